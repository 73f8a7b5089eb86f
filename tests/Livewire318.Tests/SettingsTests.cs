/*
 * Round-trips DetectorSettingsAll through BinaryFormatter, reading it back through
 * SettingsFileBinder, which throws SerializationException for any other type. It then checks that
 * Clone gives a deep copy that compares equal by value. Changing the copy leaves the source alone
 * and reaches none of the source's PropertyChanged handlers.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Livewire318.CustomTypes;
using Xunit;

namespace Livewire318.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsSurviveAnLsfRoundTripAndACloneSharesNothing()
        {
            DetectorSettingsAll settings = new DetectorSettingsAll();
            settings.SpeedUnit = new SpeedUnits(SpeedUnits.Options.mph);
            settings.Notes = "Pole 7";
            settings.MountingAngle = 12;
            settings.Output1.ZoneStart = 40;
            settings.Output1.LST = 20.5;
            settings.Output2.Function = new FunctionState(FunctionState.FunctionModes.Fault);
            settings.Output2.IsEnabledSlider2 = true;
            string changed = null;
            // Handlers are attached before export, so serializing must go through with subscribers
            // on the events.
            settings.PropertyChanged += (s, e) => changed = e.PropertyName;
            settings.Output1.PropertyChanged += (s, e) => changed = e.PropertyName;

            // Export and import, as the program writes and reads .lsf files.
            MemoryStream file = new MemoryStream();
            new BinaryFormatter().Serialize(file, settings);
            file.Position = 0;
            DetectorSettingsAll imported = (DetectorSettingsAll)new BinaryFormatter { Binder = new SettingsFileBinder() }.Deserialize(file);
            Assert.Equal(settings, imported);

            // A file that holds anything but settings is refused before it is built.
            MemoryStream other = new MemoryStream();
            new BinaryFormatter().Serialize(other, new System.Collections.Generic.List<string> { "Pole 7" });
            other.Position = 0;
            Assert.Throws<SerializationException>(() => new BinaryFormatter { Binder = new SettingsFileBinder() }.Deserialize(other));

            DetectorSettingsAll copy = imported.Clone();
            Assert.Equal(settings, copy);
            // The copy keeps Output2's output number and its second slider flag.
            Assert.Equal(2, copy.Output2.OptoNumber);
            Assert.True(copy.Output2.IsEnabledSlider2);
            copy.SpeedUnit.Value = SpeedUnits.Options.kph;
            copy.Output1.SensitivityMin = 3;
            // Neither handler fires for changes on the copy, so the clone carries no subscribers
            // and its outputs are separate objects.
            Assert.Null(changed);
            Assert.Equal(SpeedUnits.Options.mph, imported.SpeedUnit.Value);
            Assert.NotEqual(imported.Output1, copy.Output1);
            Assert.NotEqual(imported, copy);

            // The original still raises its changes, so cloning left its own handlers in place.
            settings.Output1.SensitivityMax = 9;
            Assert.Equal("SensitivityMax", changed);
        }
    }
}
