/*
 * Shows 25 coloured bins and lets callers set or clear each one, either through a bound BinArray
 * or by painting rectangles directly. When TargetSource is set, BinSet and BinClear only change
 * the matching Bin's StrengthPercentage. The XAML bindings and the converter then recolour the
 * rectangle, and BinArray's BinChanged event starts the auto-clear timer. Without a source, BinSet
 * computes the colour on a BackgroundWorker, and the completion handler paints the rectangle and
 * starts the timer. Each timer fires once and clears its bin by whichever path is active at that
 * moment.
 */
using SylaLix.CustomTypes;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SylaLix
{
    /// <summary>
    /// Interaction logic for WelnonexRadarFeed.xaml
    /// </summary>
    public partial class WelnonexRadarFeed : UserControl
    {
        
        /// <summary>
        /// Changing this runs OnTargetDataChanged, which hooks the new collection's BinChanged
        /// event.
        /// </summary>
        public static DependencyProperty TargetSourceProperty = DependencyProperty.Register("TargetSource", typeof(BinArray), typeof(WelnonexRadarFeed), new UIPropertyMetadata(new PropertyChangedCallback(OnTargetDataChanged)));
        public static DependencyProperty AutoClearEnabledProperty = DependencyProperty.Register("AutoClearEnabled", typeof(bool), typeof(WelnonexRadarFeed), new PropertyMetadata(false));
        /// <summary>
        /// TimeSpan(0,0,0,1) is days, hours, minutes and seconds, so by default a bin clears one
        /// second after being set.
        /// </summary>
        public static DependencyProperty AutoClearRateProperty = DependencyProperty.Register("AutoClearRate", typeof(TimeSpan), typeof(WelnonexRadarFeed), new PropertyMetadata(new TimeSpan(0, 0, 0, 1)));




        #region Dependency Property and events forwarding

        public BinArray TargetSource
        {
            get { return (BinArray)GetValue(TargetSourceProperty); }
            set { SetValue(TargetSourceProperty, value); }
        }

        public bool AutoClearEnabled
        {
            get { return (bool)GetValue(AutoClearEnabledProperty); }
            set { SetValue(AutoClearEnabledProperty, value); }
        }

        public TimeSpan AutoClearRate
        {
            get { return (TimeSpan)GetValue(AutoClearRateProperty); }
            set { SetValue(AutoClearRateProperty, value); }
        }
        #endregion

        /// <summary>
        /// Colour painted into a bin when it is cleared without a TargetSource; it matches the
        /// converter's brush for null.
        /// </summary>
        Color DefaultColour = Colors.AliceBlue;

        /// <summary>
        /// Number of bin rectangles, read from the grid after InitializeComponent: 25 with the
        /// shown layout. Valid bin numbers run from 1 to MaxBin.
        /// </summary>
        int MaxBin;

        public WelnonexRadarFeed()
        {
            InitializeComponent();
            MaxBin = gridBins.Children.Count;
        }

        public void BinSet(int BinNumber, int Strength)
        {
            if (TargetSource != null)
            {
                // Single throws when no bin or more than one bin has this number, so the
                // collection must hold each number exactly once.
                var ExistingBin = TargetSource.Where(b => b.BinNumber == BinNumber).Single();
                // The feed's BinChanged handler sees this change and starts the auto-clear timer
                // when enabled.
                ExistingBin.StrengthPercentage = Strength;
            }
            else
            {
                // BinNumber and Strength travel to DoWork as one int array: index 0 is the bin and
                // index 1 the strength.
                var BinSettings = new[] { BinNumber, Strength };
                var bw = new BackgroundWorker();
                bw.DoWork += bw_DoWork;
                bw.RunWorkerCompleted += bw_RunWorkerCompleted;
                // BackgroundWorker posts RunWorkerCompleted through the synchronisation context
                // current at RunWorkerAsync. A call from the UI thread therefore completes on the
                // UI thread, where rectangles may be touched.
                bw.RunWorkerAsync(BinSettings);
            }
            
        }

        public void BinClear(int BinNumber)
        {
            if (TargetSource != null)
            {
                var ExistingBin = TargetSource.Where(b => b.BinNumber == BinNumber).Single();
                // Null makes the converter return the AliceBlue brush.
                ExistingBin.StrengthPercentage = null;
            }
            else
            {
                SetBinColour(BinNumber, DefaultColour);
            }
        }

        #region Background Worker
        /// <summary>
        /// Runs on a worker thread and does only arithmetic: it checks the bin (1 to MaxBin) and
        /// strength (0 to 100) and builds the converter's colour ramp. A throw here lands in
        /// e.Error, and the completion handler's read of e.Result then rethrows it.
        /// </summary>
        void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var BinNumber = ((int[])e.Argument)[0];
            var Strength = ((int[])e.Argument)[1];
            var MinStrength = 0;
            var MaxStrength = 100;

            if (BinNumber > 0 && BinNumber <= MaxBin)
            {
                if (Strength >= MinStrength && Strength <= MaxStrength)
                {
                    var MinValue = 0;
                    var MaxValue = 255;

                    var r = MinValue;
                    var g = MinValue;

                    if (Strength < 50)
                    {
                        g = MaxValue;
                        r = System.Convert.ToInt32(5.1f * Strength);
                    }
                    else if (Strength == 50)
                    {
                        r = g = MaxValue;
                    }
                    else if (Strength > 50)
                    {
                        r = MaxValue;
                        g = System.Convert.ToInt32(MaxValue - 5.1f * (Strength - 50));
                    }

                    Object[] Args = new object[2];
                    Args[0] = BinNumber;
                    // As in the converter, g goes into the red channel and r into the green, so
                    // strength 20 gives (255, 102, 0).
                    Args[1] = Color.FromRgb(System.Convert.ToByte(g), System.Convert.ToByte(r), 0);
                    // Result is object[] { BinNumber, Color }, unpacked by position in
                    // bw_RunWorkerCompleted.
                    e.Result = Args;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Strength");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("BinNumber");
            }
        }

        void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {

            var BinNumber = (int)(((object[])e.Result)[0]);
            var BinColour = (Color)(((object[])e.Result)[1]);

            SetBinColour(BinNumber, BinColour);

            if (AutoClearEnabled)
            {
                var timerAutoClear = new DispatcherTimer();
                timerAutoClear.Interval = AutoClearRate;
                // The lambda captures this timer and the bin number, so the tick stops the right
                // timer and clears the right bin; every set gets its own timer.
                timerAutoClear.Tick += (s, args) => timerAutoClear_Tick(timerAutoClear, BinNumber);
                timerAutoClear.Start();
            }
        }
        #endregion

        private void SetBinColour(int BinNumber, Color BinColour)
        {
            // Children run top to bottom from bin25 to bin1, so bin 1 maps to index 24 and bin 25
            // to index 0.
            var IndexToChange = MaxBin - BinNumber;
            var rectToChange = gridBins.Children[IndexToChange] as Rectangle;
            // SetCurrentValue keeps that rectangle's XAML binding, so a later change to the bound
            // bin still repaints it.
            rectToChange.SetCurrentValue(Rectangle.FillProperty, new SolidColorBrush(BinColour));
            
        }

        void timerAutoClear_Tick(DispatcherTimer thisTimer,int BinNumber)
        {
            // Stopping first makes each timer fire only once.
            thisTimer.Stop();
            thisTimer = null;

            // The path is chosen at tick time, so a source bound after the set is cleared through
            // the collection.
            if (TargetSource != null)
            {
                var ExistingBin = TargetSource.Where(b => b.BinNumber == BinNumber).Single();
                // This raises BinChanged again, but with a null strength no new timer starts.
                ExistingBin.StrengthPercentage = null;
            }
            else
            {
                SetBinColour(BinNumber, DefaultColour);
            }
        }

        private static void OnTargetDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WelnonexRadarFeed feed = (WelnonexRadarFeed)d;

            // Only the current source drives the feed, so the one it replaces is let go.
            if (e.OldValue is BinArray OldSource)
            {
                OldSource.BinChanged -= feed.TargetSource_BinParametersChanged;
            }
            if (feed.TargetSource != null)
            {
                feed.TargetSource.BinChanged += feed.TargetSource_BinParametersChanged;
            }
        }

        private void TargetSource_BinParametersChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Bin)
            {
                var EditedBin = sender as Bin;

                // Any property change on a bin that holds a strength starts a new timer, including
                // a BinNumber change; clearing to null does not.
                if (EditedBin.StrengthPercentage.HasValue && AutoClearEnabled)
                {
                    var timerAutoClear = new DispatcherTimer();
                    timerAutoClear.Interval = AutoClearRate;
                    timerAutoClear.Tick += (s,args) => timerAutoClear_Tick(timerAutoClear, EditedBin.BinNumber);
                    timerAutoClear.Start();
                }
            }
        }
    }
}
