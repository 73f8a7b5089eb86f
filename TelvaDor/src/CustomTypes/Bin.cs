/*
 * Holds one range bin's number and signal strength, and notifies bindings whenever either is
 * assigned.
 */
using System.ComponentModel;

namespace TelvaDor.CustomTypes
{
    public class Bin : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        int _binNumber;
        public int BinNumber
        {
            get { return _binNumber; }
            set
            {
                _binNumber = value;
                RaisePropertyChanged("BinNumber");
            }
        }

        /// <summary>
        /// Nullable so a bin can hold no strength at all. Like BinNumber, the setter raises
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        int? _strengthPercentage;
        public int? StrengthPercentage
        {
            get { return _strengthPercentage; }
            set
            {
                _strengthPercentage = value;
                RaisePropertyChanged("StrengthPercentage");
            }
        }
    }
}
