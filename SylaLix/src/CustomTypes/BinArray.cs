/*
 * Holds the bins and re-raises every bin's PropertyChanged as one BinChanged event, so a listener
 * can follow edits to any bin without subscribing to each. Bin is a notifying holder of a bin
 * number and a nullable strength percentage, where null means the bin shows nothing.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SylaLix.CustomTypes
{
    public class BinArray : ObservableCollection<Bin>
    {
        public delegate void BinChangedHandler(object sender, PropertyChangedEventArgs e);
        public event BinChangedHandler BinChanged;
        private PropertyChangedEventHandler NewPropertyChangedHandler;

        public BinArray() : base()
        {
            // One delegate instance is kept so the same handler can be added to and removed from
            // each bin.
            NewPropertyChangedHandler = new PropertyChangedEventHandler(Bin_ItemChanged);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            
            // Added bins and the bins that replace others gain the forwarding handler, and removed
            // or replaced ones lose it, before CollectionChanged listeners are told.
            if ((e.Action == NotifyCollectionChangedAction.Add) || (e.Action == NotifyCollectionChangedAction.Replace))
            {
                foreach (Bin bin in e.NewItems)
                {
                    bin.PropertyChanged += this.NewPropertyChangedHandler;
                }
            }
            if ((e.Action == NotifyCollectionChangedAction.Remove) || (e.Action == NotifyCollectionChangedAction.Replace))
            {
                foreach (Bin bin in e.OldItems)
                {
                    //Removed items
                    bin.PropertyChanged -= this.NewPropertyChangedHandler;
                }


            }

            base.OnCollectionChanged(e);


        }

        void Bin_ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (BinChanged != null)
            {
                // The sender stays the Bin itself, which the feed uses to learn which bin changed.
                BinChanged(sender, e);
            }
        }
    }

    public class Bin : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private int _binNumber;
        private int? _strengthPercentage;

        public int BinNumber {
            get
            {
                return _binNumber;
            }
            set
            {
                _binNumber = value;
                // Both setters raise PropertyChanged even for an unchanged value, so setting the
                // same strength again starts another auto-clear timer in the feed.
                RaisePropertyChanged("BinNumber");
            }
        }
        
        public int? StrengthPercentage {
            get { return _strengthPercentage; }
            set
            {
                _strengthPercentage = value;
                RaisePropertyChanged("StrengthPercentage");
            }
        }

    }
}
