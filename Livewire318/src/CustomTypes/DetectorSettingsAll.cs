/*
 * All the settings of a unit: its two outputs and the settings it holds for itself. The program keeps
 * the unit's own copy (Detector.CurrentSettings) and the screen's copy apart, and tells them apart
 * with Equals. Each property raises PropertyChanged under its own name. The settings are exported and
 * imported as .lsf files with BinaryFormatter, so the event is not serialised.
 */
using System;
using System.ComponentModel;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class DetectorSettingsAll : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private DetectorSettingsOpto _Output1 = new DetectorSettingsOpto(1);
        public DetectorSettingsOpto Output1
        {
            get { return _Output1; }
            set
            {
                _Output1 = value;
                RaisePropertyChanged("Output1");
            }
        }

        private DetectorSettingsOpto _Output2 = new DetectorSettingsOpto(2);
        public DetectorSettingsOpto Output2
        {
            get { return _Output2; }
            set
            {
                _Output2 = value;
                RaisePropertyChanged("Output2");
            }
        }

        private SpeedUnits _SpeedUnit = new SpeedUnits(SpeedUnits.Options.kph);
        public SpeedUnits SpeedUnit
        {
            get { return _SpeedUnit; }
            set
            {
                _SpeedUnit = value;
                RaisePropertyChanged("SpeedUnit");
            }
        }

        /// <summary>
        /// The directions of travel the unit reports targets for, before the outputs' own filters.
        /// </summary>
        private Direction _DirectionFilter = new Direction(Direction.Directions.Bidirectional);
        public Direction DirectionFilter
        {
            get { return _DirectionFilter; }
            set
            {
                _DirectionFilter = value;
                RaisePropertyChanged("DirectionFilter");
            }
        }

        private LEDState _FrontLED = new LEDState(LEDState.LEDStates.On);
        public LEDState FrontLED
        {
            get { return _FrontLED; }
            set
            {
                _FrontLED = value;
                RaisePropertyChanged("FrontLED");
            }
        }

        /// <summary>
        /// Degrees between the beam and the road, which the unit corrects speeds for.
        /// </summary>
        private int _MountingAngle;
        public int MountingAngle
        {
            get { return _MountingAngle; }
            set
            {
                _MountingAngle = value;
                RaisePropertyChanged("MountingAngle");
            }
        }

        private string _Notes = string.Empty;
        public string Notes
        {
            get { return _Notes; }
            set
            {
                _Notes = value;
                RaisePropertyChanged("Notes");
            }
        }

        private RadarChannel _RadarChannelSelection = new RadarChannel(RadarChannel.RadarChannels.Channel1);
        public RadarChannel RadarChannelSelection
        {
            get { return _RadarChannelSelection; }
            set
            {
                _RadarChannelSelection = value;
                RaisePropertyChanged("RadarChannelSelection");
            }
        }

        /// <summary>
        /// The unit's firmware, shown in the commands popup; not a setting of the unit.
        /// </summary>
        private string _CurrentFirmwareVersion = string.Empty;
        public string CurrentFirmwareVersion
        {
            get { return _CurrentFirmwareVersion; }
            set
            {
                _CurrentFirmwareVersion = value;
                RaisePropertyChanged("CurrentFirmwareVersion");
            }
        }

        /// <summary>
        /// A copy that shares nothing with this one and has no listeners.
        /// </summary>
        public DetectorSettingsAll Clone()
        {
            DetectorSettingsAll copy = (DetectorSettingsAll)MemberwiseClone();
            copy.PropertyChanged = null;
            copy._Output1 = Output1.Clone();
            copy._Output2 = Output2.Clone();
            copy._SpeedUnit = new SpeedUnits(SpeedUnit.Value);
            copy._DirectionFilter = new Direction(DirectionFilter.Value);
            copy._FrontLED = new LEDState(FrontLED.Value);
            copy._RadarChannelSelection = new RadarChannel(RadarChannelSelection.Value);
            return copy;
        }

        /// <summary>
        /// Compares the unit's settings; the firmware version is not one of them.
        /// </summary>
        public override bool Equals(object obj)
        {
            DetectorSettingsAll other = obj as DetectorSettingsAll;
            return other != null
                && Output1.Equals(other.Output1)
                && Output2.Equals(other.Output2)
                && SpeedUnit.Value == other.SpeedUnit.Value
                && DirectionFilter.Value == other.DirectionFilter.Value
                && FrontLED.Value == other.FrontLED.Value
                && MountingAngle == other.MountingAngle
                && Notes == other.Notes
                && RadarChannelSelection.Value == other.RadarChannelSelection.Value;
        }

        public override int GetHashCode()
        {
            return MountingAngle;
        }
    }
}
