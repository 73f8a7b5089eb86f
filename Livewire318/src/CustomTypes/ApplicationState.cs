/*
 * The mode the main window is in: searching for a unit to connect to, busy, one of the popups, or
 * configuring a connected unit. Each popup is shown only in its own mode.
 */
using Livewire318.Base;

namespace Livewire318.CustomTypes
{
    public class ApplicationState : PropertyChangedNotifier
    {
        public enum LivewireModes { Connect, Busy, Authentication, Commands, Notes, Angle, Config, BluetoothName }

        private LivewireModes _Value;

        public ApplicationState(LivewireModes Mode)
        {
            _Value = Mode;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, also to the mode it already holds, so a popup that
        /// closed itself opens again when its mode is asked for again.
        /// </summary>
        public LivewireModes Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}
