/*
 * The settings of one of the unit's two outputs: what it does and, for vehicle detection, the zone,
 * direction, speed band and sensitivity band that a target must meet, and how long the output holds.
 * Each property raises PropertyChanged under its own name. Two settings are equal when every value
 * is, which is how the program tells that the screen's settings differ from the unit's. The settings
 * are saved in .lsf files with BinaryFormatter, so the event is not serialised.
 */
using System;
using System.ComponentModel;
using Livewire318.Base;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class DetectorSettingsOpto : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A new output detects vehicles both ways in the Full unit's default zone for its number.
        /// </summary>
        public DetectorSettingsOpto(int OptoNumber)
        {
            this.OptoNumber = OptoNumber;
            _ZoneStart = OptoNumber == 1 ? Constants.FullDefaultOpto1ZoneStart : Constants.FullDefaultOpto2ZoneStart;
            _ZoneEnd = OptoNumber == 1 ? Constants.FullDefaultOpto1ZoneEnd : Constants.FullDefaultOpto2ZoneEnd;
        }

        public int OptoNumber { get; private set; }

        private FunctionState _Function = new FunctionState(FunctionState.FunctionModes.Vehicle);
        public FunctionState Function
        {
            get { return _Function; }
            set
            {
                _Function = value;
                RaisePropertyChanged("Function");
            }
        }

        private Direction _Direction = new Direction(Direction.Directions.Bidirectional);
        public Direction Direction
        {
            get { return _Direction; }
            set
            {
                _Direction = value;
                RaisePropertyChanged("Direction");
            }
        }

        /// <summary>
        /// Milliseconds the output stays on after a detection; the detector takes seconds.
        /// </summary>
        private int _HoldTime = 1000;
        public int HoldTime
        {
            get { return _HoldTime; }
            set
            {
                _HoldTime = value;
                RaisePropertyChanged("HoldTime");
            }
        }

        /// <summary>
        /// Far edge of the detection zone in metres (the detector's high range).
        /// </summary>
        private int _ZoneStart;
        public int ZoneStart
        {
            get { return _ZoneStart; }
            set
            {
                _ZoneStart = value;
                RaisePropertyChanged("ZoneStart");
            }
        }

        /// <summary>
        /// Near edge of the detection zone in metres (the detector's low range).
        /// </summary>
        private int _ZoneEnd;
        public int ZoneEnd
        {
            get { return _ZoneEnd; }
            set
            {
                _ZoneEnd = value;
                RaisePropertyChanged("ZoneEnd");
            }
        }

        /// <summary>
        /// Low speed threshold, in the settings' speed unit.
        /// </summary>
        private double _LST = Constants.FullSpeedThresholdMinimumKph;
        public double LST
        {
            get { return _LST; }
            set
            {
                _LST = value;
                RaisePropertyChanged("LST");
            }
        }

        /// <summary>
        /// High speed threshold, in the settings' speed unit.
        /// </summary>
        private double _HST = Constants.FullSpeedThresholdMaximumKph;
        public double HST
        {
            get { return _HST; }
            set
            {
                _HST = value;
                RaisePropertyChanged("HST");
            }
        }

        private int _SensitivityMin = Constants.MinSensValue;
        public int SensitivityMin
        {
            get { return _SensitivityMin; }
            set
            {
                _SensitivityMin = value;
                RaisePropertyChanged("SensitivityMin");
            }
        }

        private int _SensitivityMax = Constants.NumOfSensThresholds;
        public int SensitivityMax
        {
            get { return _SensitivityMax; }
            set
            {
                _SensitivityMax = value;
                RaisePropertyChanged("SensitivityMax");
            }
        }

        /// <summary>
        /// Seconds between heartbeat pulses.
        /// </summary>
        private int _HeartInterval = 10;
        public int HeartInterval
        {
            get { return _HeartInterval; }
            set
            {
                _HeartInterval = value;
                RaisePropertyChanged("HeartInterval");
            }
        }

        /// <summary>
        /// Seconds each heartbeat pulse lasts.
        /// </summary>
        private int _HeartDuration = 1;
        public int HeartDuration
        {
            get { return _HeartDuration; }
            set
            {
                _HeartDuration = value;
                RaisePropertyChanged("HeartDuration");
            }
        }

        private int _FaultTime = 1;
        public int FaultTime
        {
            get { return _FaultTime; }
            set
            {
                _FaultTime = value;
                RaisePropertyChanged("FaultTime");
            }
        }

        /// <summary>
        /// Whether the unit's firmware takes a minimum sensitivity as well (issue 2 on).
        /// </summary>
        private bool _IsEnabledSlider2;
        public bool IsEnabledSlider2
        {
            get { return _IsEnabledSlider2; }
            set
            {
                _IsEnabledSlider2 = value;
                RaisePropertyChanged("IsEnabledSlider2");
            }
        }

        /// <summary>
        /// A copy that shares nothing with this one and has no listeners.
        /// </summary>
        public DetectorSettingsOpto Clone()
        {
            DetectorSettingsOpto copy = (DetectorSettingsOpto)MemberwiseClone();
            copy.PropertyChanged = null;
            copy._Function = new FunctionState(Function.Value);
            copy._Direction = new Direction(Direction.Value);
            return copy;
        }

        /// <summary>
        /// Compares the settings; IsEnabledSlider2 tells of the firmware, not of a setting.
        /// </summary>
        public override bool Equals(object obj)
        {
            DetectorSettingsOpto other = obj as DetectorSettingsOpto;
            return other != null
                && OptoNumber == other.OptoNumber
                && Function.Value == other.Function.Value
                && Direction.Value == other.Direction.Value
                && HoldTime == other.HoldTime
                && ZoneStart == other.ZoneStart
                && ZoneEnd == other.ZoneEnd
                && LST == other.LST
                && HST == other.HST
                && SensitivityMin == other.SensitivityMin
                && SensitivityMax == other.SensitivityMax
                && HeartInterval == other.HeartInterval
                && HeartDuration == other.HeartDuration
                && FaultTime == other.FaultTime;
        }

        public override int GetHashCode()
        {
            return OptoNumber;
        }
    }
}
