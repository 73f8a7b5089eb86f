/*
 * What one output of the connected unit shows live: whether it is on, how often it has come on
 * since the count was cleared, and the speed of the last target in its zone.
 */
using Livewire318.Base;

namespace Livewire318.CustomTypes
{
    public class DetectorFeedback : PropertyChangedNotifier
    {
        private bool _OptoState;
        public bool OptoState
        {
            get { return _OptoState; }
            set
            {
                _OptoState = value;
                RaisePropertyChanged("OptoState");
            }
        }

        private int _OptoCount;
        public int OptoCount
        {
            get { return _OptoCount; }
            set
            {
                _OptoCount = value;
                RaisePropertyChanged("OptoCount");
            }
        }

        private int _Speed;
        public int Speed
        {
            get { return _Speed; }
            set
            {
                _Speed = value;
                RaisePropertyChanged("Speed");
            }
        }

        public void ClearCount()
        {
            OptoCount = 0;
        }
    }
}
