/*
 * Provides a base class that lets derived types raise PropertyChanged by property name.
 */
using System.ComponentModel;

namespace Livewire318.Base
{
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            //Check for subscribers first
            if (PropertyChanged != null)
            {
                // An exception from any subscriber is caught and dropped, so this method never
                // throws from a handler. Handlers later in the invocation list are skipped once
                // one of them throws.
                try
                {
                    //Raise the event..
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (System.Exception)
                {


                }
            }
        }
    }

}
