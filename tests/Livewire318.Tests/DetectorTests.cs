/*
 * Runs Detector's jobs against a StandInDetector reached over Bluetooth. The Connect helper
 * registers the unit's port as a device, calls SetupBluetooth, connects a Client and waits for
 * ConnectionComplete. Tests then call Detector's commands and check both the unit's stored values,
 * read through its indexer by key, and Detector's CurrentSettings, so a value is shown to have
 * crossed the link. Lines the unit sends unasked, such as targets, output states and heartbeats,
 * are checked through Detector's events. The test that clears the radio variable sits in a
 * collection run apart from the others, because that variable is shared by the whole process.
 */
using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using Detector318;
using Livewire318.CustomTypes;
using Livewire318.Models;
using Xunit;

namespace Livewire318.Tests
{
    /// <summary>
    /// The detector's jobs through Detector as the program joins it: Detector, ConnectionManager,
    /// ConnectionBluetooth, the stand-in radio and the stand-in detector.
    /// </summary>
    public class DetectorTests
    {
        /// <summary>
        /// The defaults give a full unit with firmware MI-151-2 and boot left false; each test
        /// changes only the one it needs.
        /// </summary>
        private static StandInDetector Unit(bool lite = false, string firmware = "MI-151-2", bool boot = false)
        {
            return new StandInDetector(0, lite, firmware, boot, "WELNONEX-318-0100");
        }

        /// <summary>
        /// The device must be added to LIVEWIRE318_BLUETOOTH before SetupBluetooth, which returns
        /// false when that variable is unset, as NoRadioTests shows.
        /// </summary>
        private static Detector Connect(StandInDetector unit)
        {
            string address = Links.AddBluetoothDevice("WELNONEX-318-0100", unit.Port);
            Detector detector = new Detector();
            Assert.True(detector.SetupBluetooth());
            bool complete = false;
            detector.ConnectionComplete += (s, e) => complete = true;
            detector.Connect(new Client { Name = "WELNONEX-318-0100", Address = address });
            Assert.True(Links.WaitFor(() => complete));
            Assert.True(detector.Connected);
            return detector;
        }

        [Fact]
        public void SearchListsTheUnitAndConnectsToIt()
        {
            using (StandInDetector unit = Unit())
            {
                string address = Links.AddBluetoothDevice("WELNONEX-318-0101", unit.Port);
                Detector detector = new Detector();
                Assert.True(detector.SetupBluetooth());
                Client found = null;
                // Found by address, since the variable may list devices that other tests added.
                detector.SearchDiscovery += (s, e) => found = detector.Clients.Find(c => c.Address == address);

                detector.SearchStart();
                Assert.True(Links.WaitFor(() => found != null, 30000));
                Assert.Equal("WELNONEX-318-0101", found.Name);
                bool complete = false;
                detector.ConnectionComplete += (s, e) => complete = true;
                detector.Connect(found);

                Assert.True(Links.WaitFor(() => complete));
                Assert.True(detector.Connected);
                // ConnectedClient is the very Client object passed to Connect.
                Assert.Same(found, detector.ConnectedClient);
                detector.Disconnect();
                // Disconnect takes effect before it returns, so Connected is checked with no wait.
                Assert.False(detector.Connected);
            }
        }

        [Fact]
        public void CheckDetectorDetailsTellsFullLiteMissingFirmwareAndMalformedUnits()
        {
            using (StandInDetector unit = Unit())
            {
                Detector detector = Connect(unit);
                // A full unit on MI-151-2 is Valid and Full, and Output1 has its second slider
                // enabled.
                Assert.Equal(Detector.DeviceValidity.Valid, detector.CheckDetectorDetails());
                Assert.Equal(Detector.DetectorType.Full, detector.ProductType);
                Assert.Equal("MI-151-2", detector.FirmwareVersion);
                Assert.True(detector.CurrentSettings.Output1.IsEnabledSlider2);
            }
            using (StandInDetector unit = Unit(lite: true, firmware: "MI-151-1"))
            {
                Detector detector = Connect(unit);
                // A lite unit on MI-151-1 is still Valid, but for it Output2's second slider is
                // off.
                Assert.Equal(Detector.DeviceValidity.Valid, detector.CheckDetectorDetails());
                Assert.Equal(Detector.DetectorType.Lite, detector.ProductType);
                Assert.False(detector.CurrentSettings.Output2.IsEnabledSlider2);
            }
            using (StandInDetector unit = Unit(boot: true))
            {
                // With boot set the unit reports MissingFirmware, and the firmware string MI151
                // gives NotValid.
                Assert.Equal(Detector.DeviceValidity.MissingFirmware, Connect(unit).CheckDetectorDetails());
            }
            using (StandInDetector unit = Unit(firmware: "MI151"))
            {
                Assert.Equal(Detector.DeviceValidity.NotValid, Connect(unit).CheckDetectorDetails());
            }
        }

        [Fact]
        public void DownloadAllParametersFillsCurrentSettingsFromTheUnit()
        {
            using (StandInDetector unit = Unit())
            {
                Detector detector = Connect(unit);
                detector.CheckDetectorDetails();
                // Each set is sent as *KEY=VALUE and must get a reply starting with #. The text
                // uses ^^ where Notes later reads back a CR LF.
                foreach (string set in new[] { "*SU=M", "*ANGLE=12", "*CHAN=2", "*LED=DETECT", "*TEXT=Line 1^^Line 2", "*OPTO2=HEARTBEAT,60,5" })
                    Assert.True(detector.SendCommand(set, "#"));

                Assert.True(detector.DownloadAllParameters());

                DetectorSettingsAll settings = detector.CurrentSettings;
                // The download also fills SensitivityPercentiles; only its first and tenth entries
                // are checked.
                Assert.Equal(new[] { -40.0, -85.0 }, new[] { detector.SensitivityPercentiles[0], detector.SensitivityPercentiles[9] });
                Assert.Equal(SpeedUnits.Options.mph, settings.SpeedUnit.Value);
                Assert.Equal(12, settings.MountingAngle);
                Assert.Equal(RadarChannel.RadarChannels.Channel2, settings.RadarChannelSelection.Value);
                Assert.Equal(LEDState.LEDStates.Detect, settings.FrontLED.Value);
                Assert.Equal(Direction.Directions.Bidirectional, settings.DirectionFilter.Value);
                Assert.Equal("Line 1\r\nLine 2", settings.Notes);
                Assert.Equal(FunctionState.FunctionModes.Vehicle, settings.Output1.Function.Value);
                // These match the OPTO1 string the unit holds after RestoreDefaults,
                // DETECTION,B,1,100,140,5,200,5,1, with the hold of 1 s read as 1000 ms.
                Assert.Equal(new[] { 1000, 100, 140, 1, 5 }, new[] { settings.Output1.HoldTime, settings.Output1.ZoneEnd, settings.Output1.ZoneStart, settings.Output1.SensitivityMin, settings.Output1.SensitivityMax });
                // With SU=M sent above, the HST of 200 is read back in mph: 200 / 1.609344 is
                // about 124.27, compared to six places.
                Assert.Equal(200 / 1.609344, settings.Output1.HST, 6);
                Assert.Equal(FunctionState.FunctionModes.Heartbeat, settings.Output2.Function.Value);
                // OPTO2 as sent above, HEARTBEAT,60,5, gives a heartbeat output with interval 60
                // and duration 5.
                Assert.Equal(new[] { 60, 5 }, new[] { settings.Output2.HeartInterval, settings.Output2.HeartDuration });
            }
        }

        [Fact]
        public void UploadsReachTheUnitAndARefusalLeavesTheSettingAsItWas()
        {
            using (StandInDetector unit = Unit())
            {
                Detector detector = Connect(unit);
                detector.CheckDetectorDetails();
                DetectorSettingsAll settings = new DetectorSettingsAll();
                settings.SpeedUnit = new SpeedUnits(SpeedUnits.Options.mph);
                settings.Output1.Direction = new Direction(Direction.Directions.Advancing);
                settings.Output1.HoldTime = 2500;
                settings.Output1.ZoneEnd = 10;
                settings.Output1.ZoneStart = 40;
                settings.Output1.LST = 20;
                settings.Output1.HST = 80;
                settings.Output1.SensitivityMax = 5;
                settings.Output1.SensitivityMin = 2;
                settings.Output2.Function = new FunctionState(FunctionState.FunctionModes.Heartbeat);
                settings.Output2.HeartInterval = 60;
                settings.Output2.HeartDuration = 5;

                // Numbers go out with a decimal point on a machine that writes a decimal comma.
                CultureInfo culture = CultureInfo.CurrentCulture;
                // The German culture writes 2.5 as 2,5, which would put an extra comma into the
                // comma-separated OPTO1 string.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(detector.UploadOutputParameters(settings));
                CultureInfo.CurrentCulture = culture;
                Assert.True(detector.UploadNotesParameter("Line 1\r\nLine 2"));
                Assert.True(detector.UploadAngleParameter(12));
                Assert.True(detector.UploadDirectionParameter(new Direction(Direction.Directions.Receding)));
                Assert.True(detector.UploadSpeedUnitParameter(new SpeedUnits(SpeedUnits.Options.mph)));
                Assert.True(detector.UploadFrontLedParameter(new LEDState(LEDState.LEDStates.Detect)));
                Assert.True(detector.UploadRadarChannelParameter(new RadarChannel(RadarChannel.RadarChannels.Channel2)));

                // Traced: HoldTime 2500 ms goes out as 2.5, then zone end 10 and zone start 40.
                // LST 20 and HST 80 in mph go out as 32.2 and 128.7 (times 1.609344, one decimal),
                // then sensitivity max 5 before min 2; A stands for Advancing.
                Assert.Equal("DETECTION,A,2.5,10,40,32.2,128.7,5,2", unit["OPTO1"]);
                Assert.Equal("HEARTBEAT,60,5", unit["OPTO2"]);
                // Notes go out with each CR LF as ^^, Receding as R, mph as M, Detect as DETECT
                // and Channel2 as 2.
                Assert.Equal(new[] { "Line 1^^Line 2", "12", "R", "M", "DETECT", "2" },
                    new[] { unit["TEXT"], unit["ANGLE"], unit["DIR"], unit["SU"], unit["LED"], unit["CHAN"] });
                // A successful upload also updates CurrentSettings to the values sent.
                Assert.Equal(settings.Output1, detector.CurrentSettings.Output1);
                Assert.Equal(settings.Output2, detector.CurrentSettings.Output2);

                // The unit refuses an angle of 45, so the call returns false and neither the unit
                // nor CurrentSettings moves from 12.
                Assert.False(detector.UploadAngleParameter(45));
                Assert.Equal("12", unit["ANGLE"]);
                Assert.Equal(12, detector.CurrentSettings.MountingAngle);
            }
        }

        [Fact]
        public void RestoreDefaultsResetsTheUnitAndReloadsItsSettings()
        {
            using (StandInDetector unit = Unit())
            {
                Detector detector = Connect(unit);
                detector.CheckDetectorDetails();
                Assert.True(detector.UploadAngleParameter(12));
                Assert.True(detector.UploadSpeedUnitParameter(new SpeedUnits(SpeedUnits.Options.mph)));
                // OPTO1 is switched off so that the restore has to bring back the DETECTION output
                // too.
                Assert.True(detector.SendCommand("*OPTO1=OFF", "#OPTO1="));

                Assert.True(detector.RestoreDefaults());

                // Both sides are checked: the unit's keys show the reset and CurrentSettings shows
                // the reload.
                Assert.Equal(new[] { "0", "K", "DETECTION,B,1,100,140,5,200,5,1" }, new[] { unit["ANGLE"], unit["SU"], unit["OPTO1"] });
                Assert.Equal(0, detector.CurrentSettings.MountingAngle);
                Assert.Equal(SpeedUnits.Options.kph, detector.CurrentSettings.SpeedUnit.Value);
                Assert.Equal(FunctionState.FunctionModes.Vehicle, detector.CurrentSettings.Output1.Function.Value);
            }
        }

        [Fact]
        public void RebootWaitsForTheUnitToStartAgain()
        {
            using (StandInDetector unit = Unit())
            {
                Assert.True(Connect(unit).RebootDetector());
            }
        }

        [Fact]
        public void BluetoothNameIsReadAndWrittenInAtModeAndTheLinkReturnsToData()
        {
            using (StandInDetector unit = Unit())
            {
                Detector detector = Connect(unit);
                string name;
                Assert.True(detector.GetBluetoothName(out name));
                Assert.Equal("WELNONEX-318-0100", name);

                Assert.True(detector.SetBluetoothName("WELNONEX-318-ABCD"));

                Assert.True(detector.GetBluetoothName(out name));
                Assert.Equal("WELNONEX-318-ABCD", name);
                // A Valid result after the name change shows detector commands get through again
                // once the AT exchange ends.
                Assert.Equal(Detector.DeviceValidity.Valid, detector.CheckDetectorDetails());
            }
        }

        [Fact]
        public void TargetsOutputStatesAndHeartbeatsBecomeEventsAndAShortTargetIsDropped()
        {
            bool targetParseThrew = false;
            // FirstChanceException fires before any catch, so an exception that Detector catches
            // while parsing a target is still seen. The handler is process-wide, hence the stack
            // check.
            EventHandler<FirstChanceExceptionEventArgs> watch = (s, e) =>
            {
                // The handler runs on the throwing thread, whose stack shows where it was thrown.
                if ((e.Exception is IndexOutOfRangeException || e.Exception is NullReferenceException) && Environment.StackTrace.Contains("Detector.ParseTargetMessage"))
                    targetParseThrew = true;
            };
            AppDomain.CurrentDomain.FirstChanceException += watch;
            using (StandInDetector unit = Unit())
            {
                Detector detector = Connect(unit);
                Target target = null;
                bool outputChanged = false, heartbeat = false;
                detector.HeartBeatPulseReceived += () => heartbeat = true;
                // A target that no one listens for yet is passed over.
                unit.Send("02,1,0,0,A,45.0,K,35.0,-62.5");
                // The heartbeat follows the target on the link, so once it is seen the unheard
                // target has been handled. heartbeat is then reset for the last check.
                unit.Send("HB,10");
                Assert.True(Links.WaitFor(() => heartbeat));
                heartbeat = false;
                // Each Target is raised as the event's sender, not in its args.
                detector.TargetMessageReceiver += (s, e) => target = (Target)s;
                detector.OptoMessageReceiver += (s, e) => outputChanged = true;

                // Cut at its LF, this target lacks the power field and holds eight tokens.
                unit.Send("02,1,0,0,A,45.0,K,35.0\n");
                // A full target of nine tokens: direction R, speed 45.0, unit K, range 35.0 and
                // power -62.5. Receding proves that this target, not the cut A one, was raised.
                unit.Send("02,1,0,0,R,45.0,K,35.0,-62.5");
                Assert.True(Links.WaitFor(() => target != null));
                Assert.Equal(Direction.Directions.Receding, target.Direction.Value);
                Assert.Equal(new[] { 45, 35 }, new[] { target.Speed, target.RangeInMetres });
                Assert.Equal(SpeedUnits.Options.kph, target.SpeedUnit.Value);
                Assert.Equal(-62.5, target.Power);

                // OS,2,1 turns output 2 on, while output 1 stays off.
                unit.Send("OS,2,1");
                Assert.True(Links.WaitFor(() => outputChanged));
                Assert.True(detector.OptoState2);
                Assert.False(detector.OptoState1);

                unit.Send("HB,10");
                Assert.True(Links.WaitFor(() => heartbeat));
            }
            // The handler is removed before the check, so exceptions in later tests are no longer
            // watched.
            AppDomain.CurrentDomain.FirstChanceException -= watch;
            Assert.False(targetParseThrew);
        }
    }

    /// <summary>
    /// DisableParallelization makes xUnit run this collection's tests on their own, not alongside
    /// other collections, so clearing LIVEWIRE318_BLUETOOTH cannot reach a test that reads it.
    /// </summary>
    [CollectionDefinition("Radio setting", DisableParallelization = true)]
    public class RadioSetting
    {
    }

    [Collection("Radio setting")]
    public class NoRadioTests
    {
        [Fact]
        public void WithoutARadioBluetoothCannotBeSetUp()
        {
            // The variable is cleared for this process and put back in the finally block, whatever
            // the assert does.
            string devices = Environment.GetEnvironmentVariable("LIVEWIRE318_BLUETOOTH");
            Environment.SetEnvironmentVariable("LIVEWIRE318_BLUETOOTH", null);
            try
            {
                Assert.False(new Detector().SetupBluetooth());
            }
            finally
            {
                Environment.SetEnvironmentVariable("LIVEWIRE318_BLUETOOTH", devices);
            }
        }
    }
}
