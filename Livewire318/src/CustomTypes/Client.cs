/*
 * A unit found by the Bluetooth search: its address and its name, which the connection list shows.
 * A renamed unit keeps its address, so the name raises PropertyChanged for the list to follow.
 */
using Livewire318.Base;

namespace Livewire318.CustomTypes
{
    public class Client : PropertyChangedNotifier
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Address { get; set; }
    }
}
