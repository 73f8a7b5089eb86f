/*
 * Drives a radar detector over the serial text link that ConnectionManager provides: commands go
 * out as a star-prefixed line ending in a carriage return, and replies come back with a hash
 * prefix. MessageReceived queues each received batch, and ProcessMessages sorts it on background
 * tasks into target, output-state and heartbeat events. Everything else is buffered in
 * MiscMessages under MiscMessagesLock, where the polling SendCommand overloads look for their
 * expected reply. Download methods parse those replies into CurrentSettings, and Upload methods
 * update it only after the detector echoes the command. CheckDetectorDetails must run first
 * because it sets ProductType and FirmwareVersion, which later downloads and uploads read. The
 * Bluetooth name methods switch the module into AT command mode and always return it to data mode.
 */
using System;
using System.Collections.Generic;
using static ComsLibrary.Connection;
using Livewire318.Base;
using System.Configuration;
using Livewire318.CustomTypes;
using Livewire318.Utilities;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Livewire318.Models
{
    /// <summary>
    /// Adds the detector's command set on top of ConnectionManager's link. One instance holds the
    /// cached settings, the version details and the shared reply buffer that every command method
    /// and the receive path use.
    /// </summary>
    public class Detector : ConnectionManager
    {
        /// <summary>
        /// Chosen through SetOutputMode: Quiet sends *QUIET=1 and Verbose sends *QUIET=0.
        /// </summary>
        public enum DetectorModes
        {
            Quiet,
            Verbose
        }

        /// <summary>
        /// Set by ParseVersionDetails from the last digit of the product field: 1 gives Lite and 2
        /// gives Full. UploadOptoParameters reads it and forces the minimum sensitivity to 1 for
        /// Lite.
        /// </summary>
        public enum DetectorType
        {
            Lite,
            Full
        }

        /// <summary>
        /// Result of CheckDetectorDetails. Valid means the detector reports its application.
        /// MissingFirmware means it stays in boot or reports an unknown mode. NotValid means no
        /// matching reply came back or the version could not be parsed.
        /// </summary>
        public enum DeviceValidity
        {
            Valid,
            NotValid,
            MissingFirmware
        }

        public enum DownloadResults
        {
            Successful,
            Invalid,
            Failed
        }

        /// <summary>
        /// Mode named in the third token of the version reply: APP maps to Application and BOOT to
        /// Boot, and ParseVersionDetails returns null for anything else.
        /// </summary>
        private enum DetectorState
        {
            Application,
            Boot
        }

        /// <summary>
        /// detector product type ie Lite or Full
        /// </summary>
        private DetectorType? _ProductType = null;
        /// <summary>
        /// Stays null until ParseVersionDetails reads a product digit of 0 followed by a type digit
        /// of 1 or 2. UploadOptoParameters reads its Value when sending a vehicle-detection output,
        /// and that read throws InvalidOperationException while the property is still null.
        /// </summary>
        public DetectorType? ProductType
        {
            get
            {
                return _ProductType;
            }
            set
            {
                _ProductType = value;
            }
        }


        /// <summary>
        /// detector firmware version
        /// </summary>
        private string _FirmwareVersion = "MI-XXX-XXX";
        /// <summary>
        /// Holds the fourth token of the version reply; its last dash-separated part is read as the
        /// firmware issue number. The initial value splits into three parts, but its last part is
        /// not numeric. Until a version reply has been parsed, ParseFirmwareVersionForIssueNumber
        /// therefore throws FormatException on it.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return _FirmwareVersion;
            }
            set
            {
                _FirmwareVersion = value;
            }
        }


        /// <summary>
        /// Raised by ParseTargetMessage with the decoded Target as the sender and null event
        /// arguments.
        /// </summary>
        public event ComsEventHandler TargetMessageReceiver;
        protected void OnTargetMessageReceived(EventArgs e)
        {
            if (TargetMessageReceiver != null)
                this.TargetMessageReceiver(this, e);
        }


        /// <summary>
        /// Raised through OnOptoStateChanged after ParseOptoMessage has updated OptoState1 or
        /// OptoState2. The event arguments are null, so handlers read those properties instead.
        /// </summary>
        public event ComsEventHandler OptoMessageReceiver;
        protected void OnOptoStateChanged(EventArgs e)
        {
            if (OptoMessageReceiver != null)
                this.OptoMessageReceiver(this, e);
        }


        /// <summary>
        /// Raised for each dequeued message that contains HB, and is not a target or output-state
        /// message.
        /// </summary>
        public event Action HeartBeatPulseReceived;

        /// <summary>
        /// Raised once per ProcessMessages run that finds the queue non-empty, before any message
        /// in that batch is classified.
        /// </summary>
        public event Action UnformattedMessageReceived;

        public List<Target> Targets = new List<Target>();


        /// <summary>
        /// Buffer of replies that are not target, output-state or heartbeat messages.
        /// ProcessMessages appends to it on a background task, and the SendCommand overloads scan
        /// and clear it. Every access must hold MiscMessagesLock.
        /// </summary>
        public List<string> MiscMessages = new List<string>();
        /// <summary>
        /// Filled by MessageReceived and drained by ProcessMessages tasks. Several tasks can drain
        /// it at the same time, and the concurrent queue hands each message to only one of them.
        /// </summary>
        public ConcurrentQueue<string> queuedMessages = new ConcurrentQueue<string>();
        public object MiscMessagesLock = new object();
        /// <summary>
        /// Token separators for replies. A reply such as #ANGLE?12 followed by a carriage return
        /// splits into #ANGLE, 12 and an empty token, so the value sits at index 1.
        /// </summary>
        public char[] StandardCommandDelimiters = { '\r', ' ', ',', '?', '*' };

        /// <summary>
        /// Last state of output 1 reported by an output-state message; true when the detector sent
        /// 1. OptoState2 does the same for output 2.
        /// </summary>
        private bool _OptoState1 = false;
        public bool OptoState1 { get { return _OptoState1; } set { _OptoState1 = value; } }
        private bool _OptoState2 = false;
        public bool OptoState2 { get { return _OptoState2; } set { _OptoState2 = value; } }



        /// <summary>
        /// sensitivity percentiles
        /// </summary>
        private double[] SensitivityThresholds = new double[Constants.NumOfSensThresholds];
        /// <summary>
        /// Exposes the fixed ten-element array as an IList. Indexed writes reach the array, while
        /// Add or Remove throw NotSupportedException. DownloadSensitivityPercentiles fills it in
        /// order.
        /// </summary>
        public IList<double> SensitivityPercentiles { get { return SensitivityThresholds; } }



        /// <summary>
        /// current detector settings
        /// </summary>
        private DetectorSettingsAll _CurrentSettings = new DetectorSettingsAll();
        /// <summary>
        /// Local cache of the detector's settings. Download methods fill it from replies, and
        /// Upload methods change it only after the detector acknowledges the command.
        /// </summary>
        public DetectorSettingsAll CurrentSettings { get { return _CurrentSettings; } }



        /// <summary>
        /// command guard times for Bluetooth commands
        /// </summary>
        private const int BLUETOOTH_GUARDTIME_START = 1250;
        /// <summary>
        /// Guard timings in milliseconds used around the Bluetooth escape sequence. Command-mode
        /// entry takes 1250 + 3 × (150 + 150) + 1250 = 3400 ms before the first AT command.
        /// CheckDetectorDetails also uses BLUETOOTH_GUARDTIME, 150, as its loop count.
        /// </summary>
        private const int BLUETOOTH_GUARDTIME = 150;
        private const int BLUETOOTH_GUARDTIME_END = 1250;
        /// <summary>
        /// Extra wait after a successful rename and return to data mode, before SetBluetoothName
        /// returns.
        /// </summary>
        private const int BLUETOOTH_EXIT_DELAY = 2000;


        /// <summary>
        /// Wires the receive path in stages. BluetoothInitialised subscribes the
        /// connection-complete handler, which in turn subscribes MessageReceived. Replies therefore
        /// reach MiscMessages only after both events have fired.
        /// </summary>
        public Detector() : base()
        {
            this.BluetoothInitialised += new ConnectionManager.ComsEventHandler(Detector_BluetoothInitialised);
        }

        /// <summary>
        /// Runs on BluetoothInitialised and adds one ConnectionComplete handler each time that
        /// event is raised.
        /// </summary>
        private void Detector_BluetoothInitialised(object sender, EventArgs e)
        {
            base.ConnectionComplete += new ComsLibrary.Connection.ComsEventHandler(Detector_ConnectionComplete);
        }






        /// <summary>
        /// Kept in a field so DecoupleMessageHandler can remove and re-add the same delegate
        /// instance.
        /// </summary>
        private ComsLibrary.Connection.ComsEventHandler RXMessageEvent;
        /// <summary>
        /// From here on, every raw receive event goes through MessageReceived into the queue.
        /// </summary>
        private void Detector_ConnectionComplete(object sender, EventArgs e)
        {
            RXMessageEvent = new ComsLibrary.Connection.ComsEventHandler(MessageReceived);
            this.RawMessageReceiver += RXMessageEvent;
        }



        private bool _DecoupleMessageHandler = false;
        /// <summary>
        /// While true, MessageReceived is detached from RawMessageReceiver, so nothing reaches
        /// MiscMessages and any SendCommand waiting for a reply runs to its timeout. The
        /// subscription changes only when the value changes, so setting the same value twice adds
        /// or removes nothing.
        /// </summary>
        public bool DecoupleMessageHandler
        {
            get
            {
                return _DecoupleMessageHandler;
            }
            set
            {
                if (value != _DecoupleMessageHandler)
                {
                    _DecoupleMessageHandler = value;
                    if (_DecoupleMessageHandler)
                        this.RawMessageReceiver -= RXMessageEvent;
                    else
                        this.RawMessageReceiver += RXMessageEvent;
                }
            }
        }


        /// <summary>
        /// Confirm if the Detector is valid
        /// </summary>
        /// <returns></returns>
        public DeviceValidity CheckDetectorDetails()
        {
            // Asks for the version with *VER? and accepts any reply containing #VER?318. On
            // failure ActualResponse comes back empty, which triggers one retry. The parse also
            // sets ProductType, FirmwareVersion and the second-slider flags, so this must run
            // before DownloadAllParameters or any output upload.
            string ActualResponse;
            bool response = SendCommand("*VER?", "#VER?318", out ActualResponse);

            if (ActualResponse == String.Empty)
                response = SendCommand("*VER?", "#VER?318", out ActualResponse);

            if (response)
            {
                // A FormatException from parsing, such as an incompatible product digit or an
                // unreadable firmware issue, is reported as NotValid.
                DetectorState? State = null;
                try
                {
                    State = ParseVersionDetails(ActualResponse);
                }
                catch (FormatException)
                {
                    return DeviceValidity.NotValid;
                }

                if (State == DetectorState.Application) 
                    return DeviceValidity.Valid;
                else if (State == DetectorState.Boot)
                {
                    // In boot mode the detector is polled until a reply contains APP. Each of the
                    // 150 passes sleeps 100 ms and then waits up to the 3 s SendCommand timeout.
                    // The loop therefore takes 15 s only when every poll is answered at once, and
                    // each unanswered poll adds up to 3 s.
                    for (int i = 0; i < BLUETOOTH_GUARDTIME; i++) // 15 second timeout (150 x 100)
                    {
                        Thread.Sleep(100);
                        //check for correct firmware by sending
                        if (SendCommand("*VER?", "#VER?318", out ActualResponse))
                            if (ActualResponse.Contains("APP"))
                                return DeviceValidity.Valid;
                    }
                    // Reached when no poll in the whole loop reported the application.
                    return DeviceValidity.MissingFirmware;
                }
                else
                    return DeviceValidity.MissingFirmware;
            }
            else
                return DeviceValidity.NotValid;
        }

        private DetectorState? ParseVersionDetails(string VersionString)
        {
            // Example: a reply that splits into #VER, 318-AB-C01, APP and X-1-2 gives Options 318,
            // AB and C01, with product digit 0 and type digit 1, so ProductType becomes Lite.
            // FirmwareVersion becomes X-1-2, issue 2 enables both second sliders, and APP returns
            // Application.
            string[] VersionArray = VersionString.Split(StandardCommandDelimiters);
            string VerResponse = VersionArray[1];
            string[] Options = VerResponse.Split(new char[] { '-' });   //split version string into LD-MI-XXX-XXX
            // The product type is decoded only when the second token has exactly three
            // dash-separated parts and the last one has three characters. Otherwise, or when the
            // product digit fails to parse, ProductType keeps its previous value and no exception
            // is raised.
            if (Options.Length == 3)
            {
                if (Options[2].Length == 3)
                {
                    int Product;    //place holder for decoding produce number
                    // A readable product digit other than 0 is rejected as an incompatible
                    // product.
                    if (int.TryParse(Options[2][1].ToString(), NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out Product))
                        if (Product == 0)
                        {
                            int Type;
                            if (int.TryParse(Options[2][2].ToString(), NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out Type))
                                switch (Type)
                                {
                                    case 1: ProductType = DetectorType.Lite; break;
                                    case 2: ProductType = DetectorType.Full; break;
                                    // Type digits other than 1 and 2 are rejected the same way; an
                                    // unreadable type digit leaves ProductType unchanged.
                                    default: throw new FormatException("Incompatible product");     //not supported ie not 0, 1 or 2
                                }
                        }
                        else
                        {
                            throw new FormatException("Incompatible product");                      //not supported
                        }
                }
            }

            // The firmware string is stored before the issue check, so it holds the new value even
            // when ParseFirmwareVersionForIssueNumber throws.
            FirmwareVersion = VersionArray[3];

            // Issue 2 and later support a second sensitivity value and the channel setting. The
            // flags set here decide whether *OPTO replies are read and written with a ninth field.
            if (ParseFirmwareVersionForIssueNumber(FirmwareVersion) >= Constants.FirstFirmwareIssueFeatDualSensSlider)
            {
                CurrentSettings.Output1.IsEnabledSlider2 = true;
                CurrentSettings.Output2.IsEnabledSlider2 = true;
            }
            else
            {
                CurrentSettings.Output1.IsEnabledSlider2 = false;
                CurrentSettings.Output2.IsEnabledSlider2 = false;
            }

            // Returning null for an unknown mode makes CheckDetectorDetails report
            // MissingFirmware.
            switch (VersionArray[2])
            {
                case "APP": return DetectorState.Application;
                case "BOOT": return DetectorState.Boot;
                default: return null;
            }
        }

        private int ParseFirmwareVersionForIssueNumber(string FullFirmwareString)
        {
            // Example: X-1-2 gives issue 2. A string that does not split into exactly three parts,
            // or whose last part is not an integer, throws FormatException. Callers other than
            // CheckDetectorDetails do not catch it.
            string[] Options = FullFirmwareString.Split(new char[] { '-' });    //split version string
            int IssueNumber = 0;
            if (Options.Count() == 3)   //split string into 3 and check
            {
                try
                {
                    IssueNumber = Convert.ToInt32(Options[2]);
                }
                catch
                {
                    throw new FormatException(String.Format("Failed to read/parse firmware version"));
                }

                return IssueNumber;
            }
            throw new FormatException(String.Format("Failed to read & parse firmware version"));
        }

        /// <summary>
        /// Determine the Bluetooth device name
        /// </summary>
        /// <param name="BluetoothName"></param>
        /// <returns></returns>
        public bool GetBluetoothName(out string BluetoothName)
        {
            // Switches the Bluetooth module from data to command mode in three steps: an idle
            // guard period, the escape character sent three times with guard gaps, and another
            // idle period, 3400 ms in all. Every exit path then sends ATO and waits up to 5 s for
            // CONNECT, returning the module to data mode whatever the outcome.
            Thread.Sleep(BLUETOOTH_GUARDTIME_START);  //wait the initial guard time
            string ActualResponse;

            for (int i = 0; i < 3; i++)
            {
                // add some guard time between +++
                // command as per user guide
                Thread.Sleep(BLUETOOTH_GUARDTIME);
                Send("!");
                // add some guard time for safety
                Thread.Sleep(BLUETOOTH_GUARDTIME);
            }
            // add some guard time
            Thread.Sleep(BLUETOOTH_GUARDTIME_END);
            // The AT probe is tried twice; the second try runs only when the first gets no OK
            // within 3 s.
            if (!SendCommand("AT", "OK") && !SendCommand("AT", "OK"))
            {
                //return to data mode
                SendCommand("ATO", "CONNECT", 5000);
                BluetoothName = "";
                return false;
            }
            // Any reply containing a double quote is taken as the name reply.
            if (SendCommand("AT+BTN?", "\"", out ActualResponse))
            {
                // Strips backslashes, quotes, carriage returns, line feeds and spaces from both
                // ends only. A quoted name followed by a carriage return yields the bare name,
                // while the same characters inside the name are kept.
                Char[] CharstobeRemoved = { '\\', '"', '\r', '\n', ' ' };
                ActualResponse = ActualResponse.TrimStart(CharstobeRemoved);    //remove unwanted text
                ActualResponse = ActualResponse.TrimEnd(CharstobeRemoved);      //remove unwanted text
                BluetoothName = ActualResponse;                                 //assign actual response to local variable
                //return to data mode
                SendCommand("ATO", "CONNECT", 5000);
                return true;
            }
            //return to data mode
            SendCommand("ATO", "CONNECT", 5000);
            BluetoothName = "";
            return false;
        }

        /// <summary>
        /// Programme the Bluetooth device name
        /// </summary>
        /// <param name="BluetoothName"></param>
        /// <returns></returns>
        public bool SetBluetoothName(string BluetoothName)
        {
            // Enters command mode with the same 3400 ms sequence as GetBluetoothName and, like it,
            // always sends ATO before returning.
            Thread.Sleep(BLUETOOTH_GUARDTIME_START);  //wait the initial guard time

            for (int i = 0; i < 3; i++)
            {
                // add some guard time between +++
                // command as per user guide
                Thread.Sleep(BLUETOOTH_GUARDTIME);
                Send("!");
                // add some guard time for safety
                Thread.Sleep(BLUETOOTH_GUARDTIME);
            }

            // add some guard time
            Thread.Sleep(BLUETOOTH_GUARDTIME_END);

            // The probe gets a second try. Without an OK the module is put back into data mode and
            // nothing is changed.
            if (!SendCommand("AT", "OK") && !SendCommand("AT", "OK"))
            {
                SendCommand("ATO", "CONNECT", 5000);
                return false;
            }
            // programme the name
            if (SendCommand("AT+BTN=\"" + BluetoothName + "\"", "OK") &&
                SendCommand("AT+BTF=\"" + BluetoothName + "\"", "OK") &&
                // and save it for next time
                SendCommand("AT&W", "OK"))
            {
                // The name is written with AT+BTN and AT+BTF and saved with AT&W. The && chain
                // stops at the first command not answered with OK and leaves later ones unsent.
                // Only this success path waits BLUETOOTH_EXIT_DELAY after returning to data mode.
                SendCommand("ATO", "CONNECT", 5000);
                Thread.Sleep(BLUETOOTH_EXIT_DELAY);  //2s to complete the change
                return true;
            }
            else
            {
                // Reached when any of the three programming commands failed; earlier commands in
                // the chain may already have taken effect.
                SendCommand("ATO", "CONNECT", 5000);
                return false;
            }
        }






        /// <summary>
        /// Request all parameters from Loop detector
        /// </summary>
        /// <returns>true if no errors</returns>
        public bool DownloadAllParameters()
        {
            // Downloads in a fixed order and stops at the first failure. The speed unit must come
            // before both outputs, because DownloadOptoParameters converts thresholds using
            // CurrentSettings.SpeedUnit. A FormatException thrown by an output parse is not caught
            // here and propagates to the caller.
            if (DownloadSensitivityPercentiles() &&
                DownloadDirectionParameter() &&
                DownloadFrontLedParameter() &&
                DownloadAngleParameter() &&
                DownloadSpeedUnitParameter() &&
                DownloadOptoParameters(1, CurrentSettings.SpeedUnit) &&
                DownloadOptoParameters(2, CurrentSettings.SpeedUnit))
            {
                // Notes are optional: a failed notes download clears the cached notes instead of
                // failing the whole download.
                if (!DownloadNotesParameter())
                    CurrentSettings.Notes = String.Empty;

                // The channel is requested only on issue 2 or later, and its result does not
                // affect the return value. This line throws FormatException if FirmwareVersion was
                // never set from a version reply.
                if (ParseFirmwareVersionForIssueNumber(FirmwareVersion) >= 2)
                {
                    DownloadRadarChannelParameter();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets current speed sensitivity thresholds from the detector
        /// </summary>
        /// <returns>true if command was successful</returns>
        public bool DownloadSensitivityPercentiles()
        {
            // The reply is the header token followed by ten numeric thresholds, so it splits into
            // at least 11 tokens. Tokens 1 to 10 are stored at indexes 0 to 9.
            string Command = "*SENS?";
            string ExpectedResponse = "#SENS?";
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                string[] ResponseArray = ActualResponse.Split(StandardCommandDelimiters);   //split response delimited by defined characters

                // Fewer than 11 tokens returns false and leaves the array untouched.
                if (ResponseArray.Length >= 11)
                {
                    for (int i = 0; i < Constants.NumOfSensThresholds; i++)
                    {
                        double currentValue;
                        // A token that does not parse is logged and the method returns false.
                        // Values already stored stay, and the later indexes keep their previous
                        // contents.
                        if (double.TryParse(ResponseArray[i + 1], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out currentValue))
                            SensitivityThresholds[i] = currentValue;
                        else
                        {
                            DebugLog.GeneralWriteLine(DebugLog.MessageType.ERROR, "DownloadSensitivityPercentiles(): Corrupted response from the detector.");
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the members mounting angle parameters
        /// </summary>
        /// <returns>true if response was successfully parsed</returns>
        public bool DownloadAngleParameter()
        {
            // Example: a reply of #ANGLE?12 followed by a carriage return gives 12 at token 1.
            string Command = "*ANGLE?";
            string ExpectedResponse = "#ANGLE?";
            string ActualResponse;
            double value;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                if (double.TryParse(ActualResponse.Split(StandardCommandDelimiters)[1], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out value))
                {
                    // Values above 30 are clamped to 30, and there is no lower clamp.
                    // Convert.ToInt32 rounds halves to even, so 12.5 is stored as 12 and 13.5 as
                    // 14.
                    if (value > 30)
                        value = 30;
                    _CurrentSettings.MountingAngle = Convert.ToInt32(value);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets direction filter parameter from detector
        /// </summary>
        /// <returns>true if response was successfully parsed</returns>
        public bool DownloadDirectionParameter()
        {
            // The global filter is parsed with output number 0, which appears only in the
            // FormatException text. An unknown direction letter throws FormatException rather than
            // returning false.
            string Command = "*DIR?";
            string ExpectedResponse = "#DIR?";
            string ActualResponse;
            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                string ResponseString = ActualResponse.Split(StandardCommandDelimiters)[1];
                Direction ParsedDirection = ParseDirection(ResponseString, 0);

                // When the detector reports N, Bidirectional is uploaded. If that upload is
                // acknowledged, the cache holds Bidirectional, as the detector now does; if not,
                // the method returns false.
                if (ParsedDirection.Value == Direction.Directions.NoDirection)
                {
                    //if detector is in "None" mode then set it to Bidirectional
                    ParsedDirection = new Direction(Direction.Directions.Bidirectional);
                    if (UploadDirectionParameter(ParsedDirection))
                    {
                        _CurrentSettings.DirectionFilter = ParsedDirection;
                        return true;
                    }
                }
                else
                {
                    _CurrentSettings.DirectionFilter = ParsedDirection;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Download notes parameter from the detector
        /// </summary> 
        /// <returns>true if response was successfully parsed</returns>
        public bool DownloadNotesParameter()
        {
            // The notes are the text between the first question mark and the next question mark or
            // carriage return, so text after a further question mark is not read.
            string Command = "*TEXT?";
            string ExpectedResponse = "#TEXT?";
            string ActualResponse;
            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                string value = ActualResponse.Split(new char[] { '?', '\r' })[1];
                if (value != null)
                {
                    // EMPTY stands for no notes. Otherwise each ^^ is turned back into a CRLF line
                    // break, reversing the encoding used by UploadNotesParameter.
                    if (value == "EMPTY") _CurrentSettings.Notes = String.Empty;
                    else
                    {
                        value = value.Replace("^^", "\r\n");
                        _CurrentSettings.Notes = value;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Download speed unit parameter from the detector
        /// </summary> 
        /// <returns>true if response was successfully parsed</returns>
        public bool DownloadSpeedUnitParameter()
        {
            // The token after the header must be a single character. M selects mph and K selects
            // kph; anything else, including a longer token, returns false.
            string Command = "*SU?";
            string ExpectedResponse = "#SU?";
            string ActualResponse;
            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                char value;
                if (char.TryParse(ActualResponse.Split(StandardCommandDelimiters)[1], out value))
                {
                    switch (value)
                    {
                        case 'M':
                            _CurrentSettings.SpeedUnit = new SpeedUnits(SpeedUnits.Options.mph);
                            break;
                        case 'K':
                            _CurrentSettings.SpeedUnit = new SpeedUnits(SpeedUnits.Options.kph);
                            break;
                        default:
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Download front led operation mode from the detector 
        /// </summary>
        /// <returns>true if response was successfully parsed</returns>
        public bool DownloadFrontLedParameter()
        {
            // Accepts exactly ON, OFF or DETECT after the header. Any other token leaves FrontLED
            // unchanged and returns false.
            string Command = "*LED?";
            string ExpectedResponse = "#LED?";
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                string value = ActualResponse.Split(StandardCommandDelimiters)[1];
                switch (value)
                {
                    case "ON":
                        _CurrentSettings.FrontLED = new LEDState(LEDState.LEDStates.On);
                        break;
                    case "OFF":
                        _CurrentSettings.FrontLED = new LEDState(LEDState.LEDStates.Off);
                        break;
                    case "DETECT":
                        _CurrentSettings.FrontLED = new LEDState(LEDState.LEDStates.Detect);
                        break;
                    default:
                        return false;
                }
                return true;

            }
            return false;
        }

        /// <summary>
        /// Download output parameters from the detector
        /// </summary>
        /// <param name="OptoNumber"></param>
        /// <param name="CurrentSpeedUnit"></param>
        /// <returns></returns>
        public bool DownloadOptoParameters(int OptoNumber, SpeedUnits CurrentSpeedUnit)    //download settings for output 'OutputNumber'
        {
            // Only outputs 1 and 2 exist; any other number throws ArgumentOutOfRangeException
            // before anything is sent.
            DetectorSettingsOpto SelectedSettings;
            switch (OptoNumber)
            {
                case 1: SelectedSettings = _CurrentSettings.Output1; break;
                case 2: SelectedSettings = _CurrentSettings.Output2; break;
                default: throw new ArgumentOutOfRangeException();
            }

            string Command = String.Format("*OPTO{0}?", OptoNumber);
            string ExpectedResponse = String.Format("#OPTO{0}?", OptoNumber);
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                string[] ResponseArray = ActualResponse.Split(StandardCommandDelimiters);

                // Token 1 names the function. OFF and CONGESTION carry no further fields,
                // HEARTBEAT carries the interval and then the on-time, FAULT carries a fault time,
                // and DETECTION carries up to eight values. An unknown function throws
                // FormatException.
                switch (ResponseArray[1])
                {
                    case "OFF":
                        SelectedSettings.Function = new FunctionState(FunctionState.FunctionModes.Disabled);
                        return true;
                    case "DETECTION":
                        SelectedSettings.Function = new FunctionState(FunctionState.FunctionModes.Vehicle);
                        // DETECTION fields in order: direction, hold time in seconds, low range
                        // stored as ZoneEnd, high range stored as ZoneStart, low and high speed
                        // thresholds, maximum sensitivity and, on issue 2 or later, minimum
                        // sensitivity.
                        SelectedSettings.Direction = ParseDirection(ResponseArray[2], OptoNumber);
                        SelectedSettings.HoldTime = ParseHoldTime(ResponseArray[3], OptoNumber);
                        SelectedSettings.ZoneEnd = ParseRangeLow(ResponseArray[4], OptoNumber);
                        SelectedSettings.ZoneStart = ParseRangeHigh(ResponseArray[5], OptoNumber);
                        // Thresholds are converted to mph for the cache only when the passed unit
                        // is mph, which is why DownloadAllParameters fetches the unit first.
                        if (CurrentSpeedUnit.Value == SpeedUnits.Options.mph)
                        {
                            //convert from kph to mph
                            SelectedSettings.LST = SpeedConverter.ConvertToMph(ParseLST(ResponseArray[6], OptoNumber));
                            SelectedSettings.HST = SpeedConverter.ConvertToMph(ParseHST(ResponseArray[7], OptoNumber));
                        }
                        else
                        {
                            SelectedSettings.LST = ParseLST(ResponseArray[6], OptoNumber);
                            SelectedSettings.HST = ParseHST(ResponseArray[7], OptoNumber);
                        }
                        SelectedSettings.SensitivityMax = ParseSensitivity(ResponseArray[8], OptoNumber);
                        // Output 1's flag governs both outputs; ParseVersionDetails always sets
                        // both flags together. Without the second field the minimum sensitivity is
                        // fixed at 1.
                        if (CurrentSettings.Output1.IsEnabledSlider2)
                            SelectedSettings.SensitivityMin = ParseSensitivity(ResponseArray[9], OptoNumber);
                        else
                            SelectedSettings.SensitivityMin = 1;
                        return true;
                    case "CONGESTION":
                        SelectedSettings.Function = new FunctionState(FunctionState.FunctionModes.Congestion);
                        return true;
                    case "HEARTBEAT":
                        SelectedSettings.Function = new FunctionState(FunctionState.FunctionModes.Heartbeat);
                        SelectedSettings.HeartInterval = ParseHeartbeatInterval(ResponseArray[2], OptoNumber);
                        SelectedSettings.HeartDuration = ParseHeartbeatDuration(ResponseArray[3], OptoNumber);
                        return true;
                    case "FAULT":
                        SelectedSettings.Function = new FunctionState(FunctionState.FunctionModes.Fault);
                        SelectedSettings.FaultTime = ParseFaultTime(ResponseArray[2], OptoNumber);
                        return true;
                    default:
                        throw new FormatException(String.Format("Invalid function received from detector for output {0}", SelectedSettings.OptoNumber));
                }
            }

            return false;
        }

        /// <summary>
        /// Download antenna channel details (Available from firmware issue 2)
        /// </summary>
        /// <returns></returns>
        public bool DownloadRadarChannelParameter()
        {
            string Command = "*CHAN?";
            string ExpectedResponse = "#CHAN?";
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                if (ActualResponse.Contains("?1\r"))
                {
                    _CurrentSettings.RadarChannelSelection = new RadarChannel(RadarChannel.RadarChannels.Channel1);
                }
                else
                {
                    _CurrentSettings.RadarChannelSelection = new RadarChannel(RadarChannel.RadarChannels.Channel2);
                }
                return true;
            }
            return false;
        }



        /// <summary>
        /// Parse direction command from detector
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private Direction ParseDirection(string DetectorParam, int OutputNumber)
        {
            // A, R, B and N map to the four directions. A token longer than one character, or any
            // other letter, throws FormatException naming the output.
            char DirectionMessage;
            if (char.TryParse(DetectorParam, out DirectionMessage))
            {
                switch (DirectionMessage)
                {
                    case 'A': return new Direction(Direction.Directions.Advancing);
                    case 'R': return new Direction(Direction.Directions.Receding);
                    case 'B': return new Direction(Direction.Directions.Bidirectional);
                    case 'N': return new Direction(Direction.Directions.NoDirection);
                    default:
                        throw new FormatException(String.Format("Invalid direction received from detector for output {0}", OutputNumber));
                }
            }
            throw new FormatException(String.Format("Failed to read direction configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse hold time command from detector
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseHoldTime(string DetectorParam, int OutputNumber)
        {
            // The detector sends seconds and the result is milliseconds. Example: 2.5 becomes 2500
            // and 10 becomes 10000, while values outside 0 to 10 s throw.
            double HoldTime;
            if (double.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out HoldTime))
            {
                if (HoldTime >= 0 && HoldTime <= 10.0)
                    return Convert.ToInt32(HoldTime * 1000);
                else
                    throw new FormatException(String.Format("Invalid hold time received from detector for output {0}", OutputNumber));
            }
            throw new FormatException(String.Format("Failed to read hold time configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse lower range extent
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseRangeLow(string DetectorParam, int OutputNumber)
        {
            // Accepts whole metres from 6 to 150 inclusive; anything else throws.
            int Range;
            if (int.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out Range))
            {
                if (Range >= Constants.FullRangeMinimumMetres && Range <= Constants.FullRangeMaximumMetres)
                    return Range;
                else
                    throw new FormatException(String.Format("Invalid low range received from detector for output {0}", OutputNumber));
            }
            throw new FormatException(String.Format("Failed to read low range configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse upper range extent
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseRangeHigh(string DetectorParam, int OutputNumber)
        {
            // Uses the same 6 to 150 limits as ParseRangeLow; the two bounds are not compared with
            // each other.
            int Range;
            if (int.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out Range))
            {
                if (Range >= Constants.FullRangeMinimumMetres && Range <= Constants.FullRangeMaximumMetres)
                    return Range;
                else
                    throw new FormatException(String.Format("Invalid high range received from detector for output {0}", OutputNumber));
            }
            throw new FormatException(String.Format("Failed to read high range configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse low speed threshold
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private double ParseLST(string DetectorParam, int OutputNumber)
        {
            // Accepts 3.0 to 200.0 as received, before any mph conversion. Out-of-range values
            // throw instead of being clamped.
            double SpeedThreshold;
            if (double.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out SpeedThreshold))
            {
                if (SpeedThreshold >= 3.0 && SpeedThreshold <= 200.0)
                    return SpeedThreshold;
                else
                    throw new FormatException(String.Format("Invalid low speed threshold received from detector for output {0}", OutputNumber));
            }
            throw new FormatException(String.Format("Failed to read low speed threshold configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse high speed threshold
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private double ParseHST(string DetectorParam, int OutputNumber)
        {
            // Uses the same 3.0 to 200.0 limits as ParseLST; the low and high thresholds are not
            // checked against each other.
            double SpeedThreshold;
            if (double.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out SpeedThreshold))
            {
                if (SpeedThreshold >= 3.0 && SpeedThreshold <= 200.0)
                    return SpeedThreshold;
                else
                    throw new FormatException(String.Format("Invalid high speed threshold received from detector for output {0}", OutputNumber));
            }
            throw new FormatException(String.Format("Failed to read high speed threshold configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse sensitivity percentile index
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseSensitivity(string DetectorParam, int OutputNumber)
        {
            // Accepts 1 to 10 inclusive; anything outside throws.
            int SensVal;
            if (int.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out SensVal))
            {
                if (SensVal >= Constants.MinSensValue && SensVal <= Constants.NumOfSensThresholds)
                    return SensVal;
                else
                    throw new FormatException(String.Format("Invalid sensitivity received from detector for output {0}", OutputNumber));
            }
            throw new FormatException(String.Format("Failed to read sensitivity configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse heartbeat ON-time in seconds (local name Duration)
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseHeartbeatDuration(string DetectorParam, int OutputNumber)
        {
            // Unlike the range and speed parsers, out-of-range values are clamped: 0 becomes 1 and
            // 90 becomes 60. Only an unreadable token throws.
            int Duration;
            if (int.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out Duration))
            {
                if (Duration < 1)
                    Duration = 1;
                else if (Duration > 60)
                    Duration = 60;
                return Duration;
            }
            throw new FormatException(String.Format("Failed to read heartbeat ON-time configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse heartbeat period in seconds (local name Interval)
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseHeartbeatInterval(string DetectorParam, int OutputNumber)
        {
            // Clamped to 10 to 3600 seconds, so 5 becomes 10 and 7200 becomes 3600.
            int Interval;
            if (int.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out Interval))
            {
                if (Interval < 10)
                    Interval = 10;
                else if (Interval > 3600)
                    Interval = 3600;
                return Interval;
            }
            throw new FormatException(String.Format("Failed to read heartbeat period configuration for output {0}", OutputNumber));
        }

        /// <summary>
        /// Parse fault time
        /// </summary>
        /// <param name="DetectorParam"></param>
        /// <param name="OutputNumber"></param>
        /// <returns></returns>
        private int ParseFaultTime(string DetectorParam, int OutputNumber)
        {
            // Clamped to 1 to 36, so 0 becomes 1 and 40 becomes 36.
            int FaultTime;
            if (int.TryParse(DetectorParam, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out FaultTime))
            {
                if (FaultTime < 1)
                    FaultTime = 1;
                else if (FaultTime > 36)
                    FaultTime = 36;
                return FaultTime;
            }
            throw new FormatException(String.Format("Failed to read fault time configuration for output {0}", OutputNumber));
        }






        /// <summary>
        /// Upload output parameters
        /// </summary>
        /// <param name="NewSettings"></param>
        /// <returns></returns>
        public bool UploadOutputParameters(DetectorSettingsAll NewSettings)
        {
            // Output 2 is sent only when output 1 was acknowledged. A false result may therefore
            // still mean output 1 changed on the detector and in the cache.
            if (UploadOptoParameters(NewSettings.Output1, NewSettings.SpeedUnit) && UploadOptoParameters(NewSettings.Output2, NewSettings.SpeedUnit))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Upload text to the detector
        /// </summary>
        /// <param name="NewText"></param>
        /// <returns></returns>
        public bool UploadNotesParameter(string NewText)
        {
            // Line breaks are sent as ^^ so the text fits on a single command line. After the echo
            // the cached Notes hold the text with CRLF breaks again, as a download gives it.
            string Command = "*TEXT=";
            string ExpectedResponse = "#TEXT=";
            NewText = NewText.Replace("\r\n", "^^");
            Command += NewText;
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                _CurrentSettings.Notes = NewText.Replace("^^", "\r\n");
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Upload Angle parameter
        /// </summary>
        /// <param name="NewAngle"></param>
        /// <returns></returns>
        public bool UploadAngleParameter(int NewAngle)
        {

            // The angle is sent as given with no range check here, while DownloadAngleParameter
            // clamps readings to 30.
            string Command = "*ANGLE=";
            string ExpectedResponse = "#ANGLE=";
            Command += NewAngle;
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                    _CurrentSettings.MountingAngle = NewAngle;
                    return true;
            }
            return false;

        }

        /// <summary>
        /// Writes the global direction filter. Only Advancing and Receding have their own letters;
        /// Bidirectional and NoDirection both send B, yet the cache stores the direction as passed.
        /// </summary>
        public bool UploadDirectionParameter(Direction NewDirection)
        {
            //build the command
            string Command = "*DIR=";
            string ExpectedResponse = "#DIR=";
            switch (NewDirection.Value)
            {
                case Direction.Directions.Advancing: Command += "A"; break;
                case Direction.Directions.Receding: Command += "R"; break;
                default: Command += "B"; break;
            }
            string ActualResponse;
            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                _CurrentSettings.DirectionFilter = NewDirection;
                return true;
            }
            return false;
        }






        /// <summary>
        /// Upload speed unit parameter
        /// </summary>
        /// <param name="NewSetting"></param>
        /// <returns></returns>
        public bool UploadSpeedUnitParameter(SpeedUnits NewSetting)
        {
            // M is sent for mph and K for kph. After the echo the cache gets a new SpeedUnits
            // built from the value, not the caller's object.
            string Command = "*SU=";
            string ExpectedResponse = "#SU=";
            string ActualResponse;

            switch (NewSetting.Value)
            {
                case SpeedUnits.Options.mph:
                    Command += "M";
                    break;
                case SpeedUnits.Options.kph:
                    Command += "K";
                    break;
            }

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                _CurrentSettings.SpeedUnit = new SpeedUnits(NewSetting.Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upload front led operation mode
        /// </summary>
        /// <param name="FrontLedState"></param>
        /// <returns></returns>
        public bool UploadFrontLedParameter(LEDState FrontLedState)
        {
            // Once the detector echoes #LED=, the cache receives a new LEDState built from the
            // value.
            string Command = "*LED=";
            string ExpectedResponse = "#LED=";
            string ActualResponse;

            switch (FrontLedState.Value)
            {
                case LEDState.LEDStates.Off:
                    Command += "OFF";
                    break;
                case LEDState.LEDStates.On:
                    Command += "ON";
                    break;
                case LEDState.LEDStates.Detect:
                    Command += "DETECT";
                    break;
            }
            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                _CurrentSettings.FrontLED = new LEDState(FrontLedState.Value);
                return true;
            }
            return false;
        }

        public bool UploadOptoParameters(DetectorSettingsOpto OutputSettings, SpeedUnits CurrentSpeedUnit)
        {
            // Numbers are written in en-US form whatever the thread's culture, with a point as
            // decimal separator. Example for output 1 in kph: vehicle mode, advancing, hold time
            // 2500 ms, ZoneEnd 10, ZoneStart 40, thresholds 20 and 80, sensitivity 5 and, on issue
            // 2 or later, minimum 2. This gives *OPTO1=DETECTION,A,2.5,10,40,20.0,80.0,5,2.
            string RootCommand = "*OPTO" + OutputSettings.OptoNumber + "=";

            string Argument = string.Empty;

            switch (OutputSettings.Function.Value)
            {
                // OFF disables the output; after the echo the cached output is replaced like any
                // other mode.
                case FunctionState.FunctionModes.Disabled:
                    Argument = "OFF";
                    break;
                case FunctionState.FunctionModes.Vehicle:
                    Argument = "DETECTION";                 //S1
                    Argument += ",";
                    switch (OutputSettings.Direction.Value)
                    {
                        case Direction.Directions.Advancing:
                            Argument += "A";
                            break;
                        case Direction.Directions.Receding:
                            Argument += "R";
                            break;
                        case Direction.Directions.Bidirectional:
                            Argument += "B";
                            break;
                        default:
                            Argument += "N";
                            break;
                    }                                       //S2
                    Argument += ",";
                    // Milliseconds are turned back into seconds: 2500 becomes 2.5 and 10000
                    // becomes 10.
                    Argument += (OutputSettings.HoldTime / 1000d).ToString(CultureInfo.GetCultureInfo("en-US"));   //S3
                    Argument += ",";
                    Argument += OutputSettings.ZoneEnd;                      //S4
                    Argument += ",";
                    Argument += OutputSettings.ZoneStart;                    //S5
                    Argument += ",";
                    // In mph mode the cached thresholds are converted to kph and written with #.#,
                    // which drops a zero decimal: 32.19 becomes 32.2 and 32.0 becomes 32. In kph
                    // mode N1 always keeps one decimal, so 20 becomes 20.0.
                    if (CurrentSpeedUnit.Value == SpeedUnits.Options.mph)
                    {
                        //convert mph to kph
                        Argument += SpeedConverter.ConvertToKph(OutputSettings.LST).ToString("#.#", CultureInfo.GetCultureInfo("en-US"));
                        Argument += ",";
                        Argument += SpeedConverter.ConvertToKph(OutputSettings.HST).ToString("#.#", CultureInfo.GetCultureInfo("en-US"));
                        Argument += ",";
                    }
                    else
                    {
                        Argument += OutputSettings.LST.ToString("N1", CultureInfo.GetCultureInfo("en-US"));
                        Argument += ",";
                        Argument += OutputSettings.HST.ToString("N1", CultureInfo.GetCultureInfo("en-US"));
                        Argument += ",";
                    }                                                   //S6 and S7
                    Argument += OutputSettings.SensitivityMax;          //S8
                    // For Lite products the minimum sensitivity on the passed object is set to 1
                    // before sending. ProductType must already be set, or reading Value throws.
                    if (ProductType.Value == DetectorType.Lite)
                        OutputSettings.SensitivityMin = 1;
                    // The ninth field is written only when output 1's second-slider flag is on,
                    // matching how DownloadOptoParameters reads it.
                    if (CurrentSettings.Output1.IsEnabledSlider2)
                    {
                        Argument += ",";
                        Argument += OutputSettings.SensitivityMin;      //S9
                    }
                    break;
                // HEARTBEAT sends the interval and then the on-time, the same order
                // DownloadOptoParameters reads them back.
                case FunctionState.FunctionModes.Heartbeat:
                    Argument = "HEARTBEAT";                             //S1      
                    Argument += ",";
                    Argument += OutputSettings.HeartInterval;           //S2
                    Argument += ",";
                    Argument += OutputSettings.HeartDuration;          //S3
                    break;
                case FunctionState.FunctionModes.Fault:
                    Argument = "FAULT";                                 //S1
                    Argument += ",";
                    Argument += OutputSettings.FaultTime;               //S2
                    break;
                // Congestion, and any other unlisted mode, leaves the argument empty, so nothing
                // is sent and the method returns false.
                default:
                    break;

            }

            if (Argument != string.Empty)
            {
                string Command = RootCommand + Argument;
                string ExpectedResponse = "#OPTO" + OutputSettings.OptoNumber + "=";
                string ActualResponse;

                if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                {
                    // After the detector's echo, the cached output is replaced with the result of
                    // Clone; any number other than 1 is stored as Output2.
                    if (OutputSettings.OptoNumber == 1)
                    {
                        _CurrentSettings.Output1 = OutputSettings.Clone();
                    }
                    else
                    {
                        _CurrentSettings.Output2 = OutputSettings.Clone();
                    }
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Upload antenna channel setting (Only available from firmware issue 2)
        /// </summary>
        /// <param name="NewChannel"></param>
        /// <returns></returns>
        public bool UploadRadarChannelParameter(RadarChannel NewChannel)
        {
            // Channel 1 sends 1 and channel 2 sends 2. Once #CHAN= is echoed, the cache gets a new
            // RadarChannel.
            string Command = "*CHAN=";
            string ExpectedResponse = "#CHAN=";
            string ActualResponse;

            switch (NewChannel.Value)
            {
                case RadarChannel.RadarChannels.Channel1:
                    Command += "1";
                    break;
                case RadarChannel.RadarChannels.Channel2:
                    Command += "2";
                    break;
            }

            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
            {
                _CurrentSettings.RadarChannelSelection = new RadarChannel(NewChannel.Value);
                return true;
            }
            return false;
        }






        /// <summary>
        /// Configuration mode for sending command mode or verbose mode
        /// </summary>
        /// <param name="Mode">Select either DetectorModes.Quiet for command mode or DetectorModes.Verbose for verbose mode</param>
        /// <returns>true if response was returned</returns>
        public bool SetOutputMode(DetectorModes Mode)
        {
            // Quiet sends 1 and Verbose sends 0; the reply is checked only for the echoed header.
            string Command = "*QUIET=";
            string ExpectedResponse = "#QUIET=";
            switch (Mode)
            {
                case DetectorModes.Quiet: Command += "1"; break;
                case DetectorModes.Verbose: Command += "0"; break;
            }
            string ActualResponse;
            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                return true;
            return false;
        }

        /// <summary>
        /// Enables/disables heartbeat messages to be sent. Either a heartbeat or opto or target message will be returned every 10 seconds
        /// </summary>
        /// <param name="Enable">true to enable, false to disable</param>
        /// <returns></returns>
        public bool ConfigureSystemHeartBeat(bool Enable)
        {
            // Sends 10 to enable and 0 to disable; only the #HBP= echo is checked.
            string Command = "*HBP=";
            string ExpectedResponse = "#HBP=";
            Command += (Enable ? "10" : "0");    //10 seconds or disabled
            string ActualResponse;
            return SendCommand(Command, ExpectedResponse, out ActualResponse);
        }

        /// <summary>
        /// Restore Defaults
        /// </summary>
        /// <returns></returns>
        public bool RestoreDefaults()
        {
            // Each default is restored in a fixed nested order, and a failure skips all later
            // steps. The channel and the notes have no reset step here.
            bool SuccessfulRestore = false;

            // Quiet mode is entered first; if that fails, nothing is reset and false is returned.
            if (SetOutputMode(DetectorModes.Quiet))
            {
                string Command = "*OPTO1^";
                string ExpectedResponse = "#OPTO1^";
                string ActualResponse;

                if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                {
                    Command = "*OPTO2^";
                    ExpectedResponse = "#OPTO2^";
                    if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                    {
                        Command = "*DIR^";
                        ExpectedResponse = "#DIR^";
                        if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                        {
                            Command = "*SU^";
                            ExpectedResponse = "#SU^";
                            if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                            {
                                Command = "*ANGLE^";
                                ExpectedResponse = "#ANGLE^";
                                if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                                {
                                    Command = "*LED^";
                                    ExpectedResponse = "#LED^";
                                    if (SendCommand(Command, ExpectedResponse, out ActualResponse))
                                    {
                                        // The cache is reloaded from the detector so it reflects
                                        // the restored defaults, and only a full reload counts as
                                        // success.
                                        if (this.DownloadAllParameters())
                                            SuccessfulRestore = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Verbose mode is restored whatever happened above, and failing to restore it
                // makes the whole result false.
                if (!SetOutputMode(DetectorModes.Verbose))
                    SuccessfulRestore = false;
            }
            return SuccessfulRestore;
        }

        /// <summary>
        /// Flush
        /// </summary>
        public void Flush()
        {

            // Sends a bare carriage return and waits 50 ms; MiscMessages is not cleared here.
            SendCommand("");
            Thread.Sleep(50);
        }

        /// <summary>
        /// Reboot Detector
        /// </summary>
        /// <returns></returns>
        public bool RebootDetector()
        {
            // Succeeds when any message containing 318 arrives within 20 s; its content is not
            // otherwise checked. The caller is blocked for up to 20 s.
            string Command = "*REBOOT!";
            string ExpectedResponse = "318";
            string ActualResponse;

            if (SendCommand(Command, ExpectedResponse, out ActualResponse, 20000))//wait 20 seconds
                return true;
            return false;
        }







        /// <summary>
        /// Send command by automatically appending carriage return character
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public bool SendCommand(string Command)
        {
            // Writes the command with a carriage return and returns Send's result without waiting
            // for any reply.
            return Send(Command + "\r");
        }

        /// <summary>
        /// Send command, waits for response for 3 seconds until timeout occurs. 
        /// Response must match passed expected response parameter
        /// Carriage return character "\r" is automatically appended
        /// </summary>
        /// <param name="Command">Command string</param>
        /// <param name="ActualResponse">Response string</param>
        /// <returns>true if response was successful</returns>
        public bool SendCommand(string Command, out string ActualResponse)
        {
            // Uses the default 3000 ms wait.
            return SendCommand(Command, out ActualResponse, 3000);
        }

        public bool SendCommand(string Command, out string ActualResponse, int TimeoutMS)
        {
            bool SuccessfulResponse = false;

            // Polls every 10 ms, so 3000 ms gives 300 polls. The loop has no early exit, so it
            // always runs all of its polls.
            int Attempts = TimeoutMS / 10;                                  // loop iterations

            ActualResponse = "";

            if (Send(Command + "\r"))
            {
                for (int i = 0; i < Attempts; i++)                          // [1] Keep looping until timeout
                {
                    Thread.Sleep(10);                                       // every 10ms look for response

                    if (MiscMessages != null)
                    {
                        lock (MiscMessagesLock)
                        {
                            // Every poll appends each buffered message to ActualResponse and
                            // clears the buffer, so each message is taken once. The result is
                            // true when any message was buffered during the wait.
                            foreach (string r in MiscMessages)
                            {

                                ActualResponse += r;
                                SuccessfulResponse = true;
                            }
                            MiscMessages.Clear();
                        }
                    }
                }
            }
            return SuccessfulResponse;
        }

        /// <summary>
        /// Send command, wait until timeout (default 3 seconds) until expected response is received
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ExpectedResponse"></param>
        /// <returns></returns>
        public bool SendCommand(string Command, string ExpectedResponse)
        {
            // Discards the reply text and uses the 3000 ms default.
            string ActualResponse = "";
            return SendCommand(Command, ExpectedResponse, out ActualResponse, 3000);
        }

        /// <summary>
        /// Wait until timeout [ms] until expected response is received
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ExpectedResponse"></param>
        /// <param name="TimeoutMS"></param>
        /// <returns></returns>
        public bool SendCommand(string Command, string ExpectedResponse, int TimeoutMS)
        {
            string ActualResponse = "";
            return SendCommand(Command, ExpectedResponse, out ActualResponse, TimeoutMS);
        }

        /// <summary>
        /// Send command, wait until timeout (default 3 seconds) until expected response is received; but return the actual response
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ExpectedResponse"></param>
        /// <param name="ActualResponse"></param>
        /// <returns></returns>
        public bool SendCommand(string Command, string ExpectedResponse, out string ActualResponse)
        {
            // Uses the 3000 ms default; ActualResponse is empty when no matching message arrives.
            return SendCommand(Command, ExpectedResponse, out ActualResponse, 3000);
        }

        /// <summary>
        /// Wait until timeout [ms] until expected response is received; but return the actual response
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="ExpectedResponse"></param>
        /// <param name="ActualResponse"></param>
        /// <param name="TimeoutMS"></param>
        /// <returns></returns>
        public bool SendCommand(string Command, string ExpectedResponse, out string ActualResponse, int TimeoutMS)
        {
            // The core of every reply-checked command: TimeoutMS / 10 polls of 10 ms each, so 3000
            // ms allows 300 polls and 5000 ms allows 500. The calling thread is blocked
            // throughout, and replies arrive only while MessageReceived is attached.
            int Attempts = TimeoutMS / 10;      // loop iterations

            // Left empty on every failure path; CheckDetectorDetails relies on this to decide
            // whether to retry.
            ActualResponse = "";

            // Debug messages
            DebugLog.CommsWriteLine(DebugLog.MessageType.COMMS_TX, Command);

            try {
                if (Send(Command + "\r"))
                {
                    for (int i = 0; i < Attempts; i++)
                    {
                        Thread.Sleep(10);

                        if (MiscMessages != null)
                        {
                            lock (MiscMessagesLock)
                            {
                                foreach (string r in MiscMessages)
                                {
                                    // Matching is by substring, so the expected text may appear
                                    // anywhere in the message, and the first match in buffer order
                                    // wins.
                                    if (r.Contains(ExpectedResponse))
                                    {
                                        ActualResponse = r;
                                        // Clearing also discards any unrelated messages that
                                        // arrived in the same window.
                                        MiscMessages.Clear();   //clear any buffered messages to ensure next expected messages are not preceeded by an incorrect message

                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    DebugLog.GeneralWriteLine(DebugLog.MessageType.ERROR, "Unable to send the command to the detector.");
                }
            }
            catch (Exception ex) {
                // Any exception from Send or the polling loop is logged and reported as false,
                // just like a timeout.
                DebugLog.GeneralWriteLine(DebugLog.MessageType.ERROR, "In Detector.SendCommand(....): " + ex.Message);
            }

            return false;   //timed out
        }







        /// <summary>
        /// Runs on each raw receive event. Each message in the connection's current list is
        /// enqueued, and a thread-pool task is started to process the queue, so parsing and event
        /// raising happen off the receiving thread.
        /// </summary>
        private void MessageReceived(object sender, EventArgs e)
        {
            //add any valid messages to the queued messages to process
            foreach (string m in AllMessagesReceived)
            {
                queuedMessages.Enqueue(m);
            }

            //schedule task to process message
            Task.Run(() => ProcessMessages());
        }
        private void ProcessMessages()
        {
            // Messages are classified by substring: character code 2 followed by 02 marks a target
            // message, character code 2 followed by OS an output-state message, and HB, a
            // heartbeat. The checks run in that order, so a message matching more than one header
            // goes to the first match.
            char loopdetAddressChar = '\u0002';

            string targetMessageHeader = loopdetAddressChar + "02";
            string OptoMessageHeader = loopdetAddressChar + "OS";
            string heartbeatHeader = "HB,";

            string currentMessage = "";
            // Several ProcessMessages tasks can run at once. TryDequeue hands each message to
            // exactly one of them, but the order across tasks is not guaranteed.
            if (queuedMessages.Count > 0)
            {
                if (UnformattedMessageReceived != null)
                    UnformattedMessageReceived();

                // Messages starting with character code 2 are logged as hex bytes followed by the
                // text; others are logged as plain text.
                while (queuedMessages.TryDequeue(out currentMessage))
                {
                    //Debug message
                    if (currentMessage[0] == 2)
                        DebugLog.CommsWriteLine(DebugLog.MessageType.COMMS_RX, BitConverter.ToString(Encoding.Default.GetBytes(currentMessage)) + "(" + currentMessage + ")");
                    else
                        DebugLog.CommsWriteLine(DebugLog.MessageType.COMMS_RX, currentMessage);

                    if (currentMessage.Contains(targetMessageHeader))            //target message check
                    {
                        try
                        {
                            ParseTargetMessage(currentMessage);
                        }
                        catch (FormatException)
                        {
                            // Parse errors are dropped unless the VerboseMode app setting is true;
                            // a missing setting reads as false. When rethrown, the exception ends
                            // this task, and the rest of the queue is left for the next run.
                            if (Convert.ToBoolean(ConfigurationManager.AppSettings.Get("VerboseMode")))
                            {
                                throw;
                            }
                        }
                    }
                    else if (currentMessage.Contains(OptoMessageHeader))         //opto message check
                    {
                        try
                        {
                            ParseOptoMessage(currentMessage);
                        }
                        catch (FormatException)
                        {
                            if (Convert.ToBoolean(ConfigurationManager.AppSettings.Get("VerboseMode")))
                            {
                                throw;
                            }
                        }
                    }
                    else if (currentMessage.Contains(heartbeatHeader))           //heartbeat check
                    {
                        // Heartbeats only raise the event and never reach MiscMessages, so
                        // SendCommand cannot match them.
                        if (HeartBeatPulseReceived != null)
                            HeartBeatPulseReceived();
                    }
                    else
                    {
                        lock (MiscMessagesLock)
                        {
                            // This is the only place MiscMessages is filled, so every reply
                            // SendCommand can match comes through here.
                            MiscMessages.Add(currentMessage);   //include other messages; these will get cleared at various stages and may not always be accessed
                        }
                    }
                }   //end process message loop
            }
        }//end process messages

        private void ParseTargetMessage(string Message)
        {
            // Field layout after splitting: token 4 is the direction letter, 5 the speed, 6 the
            // unit letter, 7 the range and 8 the power. A and X mean advancing and R and Y
            // receding; M is mph and K is kph.
            string[] MessageArray = Message.Split(StandardCommandDelimiters);
            if (MessageArray.Length >= 9)
            {
                try
                {
                    Target TargetObject = new Target();
                    char DirectionMessage;
                    // Each failed field throws its own FormatException, but the catch below
                    // replaces it with the generic invalid-target message, so only the full
                    // message text survives.
                    if (char.TryParse(MessageArray[4], out DirectionMessage))
                    {
                        double TargetSpeed;
                        if (double.TryParse(MessageArray[5], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out TargetSpeed))
                        {
                            char SpeedUnitMessage;
                            if (char.TryParse(MessageArray[6], out SpeedUnitMessage))
                            {
                                double TargetRange;
                                if (double.TryParse(MessageArray[7], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out TargetRange))
                                {
                                    double TargetPower;
                                    if (double.TryParse(MessageArray[8], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out TargetPower))
                                    {
                                        //no exceptions therefore all target message components have successfully been read
                                        //store message in ToString() form in memory
                                        TargetObject.Timestamp = DateTime.Now;

                                        if (DirectionMessage == 'A' || DirectionMessage == 'X')
                                            TargetObject.Direction = new Direction(Direction.Directions.Advancing);
                                        else if (DirectionMessage == 'R' || DirectionMessage == 'Y')
                                            TargetObject.Direction = new Direction(Direction.Directions.Receding);
                                        else
                                            throw new FormatException(String.Format("Invalid direction in target message:\r{0}", Message));

                                        // Speed and range are rounded with Convert.ToInt32, which
                                        // rounds halves to even: 42.5 becomes 42 and 43.5 becomes
                                        // 44.
                                        TargetObject.Speed = Convert.ToInt32(TargetSpeed);

                                        if (SpeedUnitMessage == 'M')
                                            TargetObject.SpeedUnit.Value = SpeedUnits.Options.mph;
                                        else if (SpeedUnitMessage == 'K')
                                            TargetObject.SpeedUnit.Value = SpeedUnits.Options.kph;
                                        else
                                            throw new FormatException(String.Format("Invalid speed unit in target message:\r{0}", Message));

                                        TargetObject.RangeInMetres = Convert.ToInt32(TargetRange);

                                        TargetObject.Power = TargetPower;
                                        // The Target is passed as the sender with null event
                                        // arguments; it is not added to Targets.
                                        if (TargetMessageReceiver != null)
                                            TargetMessageReceiver(TargetObject, null);
                                    }
                                    else
                                        throw new FormatException(String.Format("Invalid power in target message:\r{0}", Message));
                                }
                                else
                                    throw new FormatException(String.Format("Invalid range in target message:\r{0}", Message));
                            }
                            else
                                throw new FormatException(String.Format("Invalid speed unit in target message:\r{0}", Message));
                        }
                        else
                            throw new FormatException(String.Format("Invalid speed in target message:\r{0}", Message));
                    }
                    else
                        throw new FormatException(String.Format("Failed to parse direction in target message:\r{0}", Message));
                }
                catch (FormatException)
                { 
                    throw new FormatException(String.Format("Invalid target message received from detector:\r{0}", Message));
                }
            }
            else
                throw new FormatException(String.Format("Invalid target message received from detector:\r{0}", Message));
        }

        private void ParseOptoMessage(string Message)
        {
            // Token 1 is the output number and token 2 its state; only outputs 1 and 2 with state
            // 0 or 1 are accepted. Example: tokens of header, 2 and 1 set OptoState2 to true and
            // raise OptoMessageReceiver.
            string[] MessageArray = Message.Split(StandardCommandDelimiters);
            try
            {
                int OptoNumber;
                if (int.TryParse(MessageArray[1], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out OptoNumber))
                {
                    int OptoState;
                    if (int.TryParse(MessageArray[2], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out OptoState))
                    {
                        if (OptoState == 0 || OptoState == 1)
                        {
                            switch (OptoNumber)
                            {
                                // The state is updated before the event fires, so handlers read
                                // the new value. An output number other than 1 or 2 throws.
                                case 1: OptoState1 = Convert.ToBoolean(OptoState); break;
                                case 2: OptoState2 = Convert.ToBoolean(OptoState); break;
                                default:
                                    throw new FormatException(String.Format("Invalid opto state in opto message received from detector:\r{0}", Message));
                            }
                            OnOptoStateChanged(null);
                        }
                        else
                            throw new FormatException(String.Format("Invalid opto state in opto message received from detector:\r{0}", Message));
                    }
                    else
                        throw new FormatException(String.Format("Invalid opto state in opto message received from detector:\r{0}", Message));
                }
                else
                    throw new FormatException(String.Format("Invalid opto number in opto message received from detector:\r{0}", Message));
            }
            catch (FormatException)
            {
                // Every inner FormatException is replaced by the generic invalid-opto message,
                // which ProcessMessages drops unless VerboseMode is on.
                throw new FormatException(String.Format("Invalid opto message received from detector:\r{0}", Message));
            }
        }
    }
}
