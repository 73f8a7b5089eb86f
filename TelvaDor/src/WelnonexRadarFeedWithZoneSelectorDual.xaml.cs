/*
 * Hosts a radar feed, two coloured zone overlays and a four-thumb slider inside a Viewbox, and
 * exposes their settings as dependency properties that the XAML binds to. Bin strength updates
 * pass straight through to the radar feed element. The slider's four values are two-way bound to
 * the zone edge properties. Its change handler keeps each edge at least MinZoneSize away from its
 * partner, then raises OnValueChanged. Hovering over a thumb raises OnMouseEnterSlider or
 * OnMouseLeaveSlider, each carrying the name of the zone property that thumb edits. The Viewbox's
 * size is copied into the read-only render size properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SylaLix.CustomTypes;
using TelvaDor;

namespace TelvaDor
{
    /// <summary>
    /// Interaction logic for WelnonexRadarFeedWithZoneSelectorDual.xaml
    /// </summary>
    public partial class WelnonexRadarFeedWithZoneSelectorDual : UserControl
    {
        public static DependencyProperty TargetSourceProperty =
            DependencyProperty.Register("TargetSource", typeof(BinArray), typeof(WelnonexRadarFeedWithZoneSelectorDual), new UIPropertyMetadata());

        public BinArray TargetSource
        {
            get { return (BinArray)GetValue(TargetSourceProperty); }
            set { SetValue(TargetSourceProperty, value); }
        }


        public static DependencyProperty AutoClearEnabledProperty =
            DependencyProperty.Register("AutoClearEnabled", typeof(bool), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(false));

        public bool AutoClearEnabled
        {
            get { return (bool)GetValue(AutoClearEnabledProperty); }
            set { SetValue(AutoClearEnabledProperty, value); }
        }

        public static DependencyProperty AutoClearRateProperty =
            DependencyProperty.Register("AutoClearRate", typeof(TimeSpan), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(new TimeSpan(0, 0, 0, 1, 0)));

        public TimeSpan AutoClearRate
        {
            get { return (TimeSpan)GetValue(AutoClearRateProperty); }
            set { SetValue(AutoClearRateProperty, value); }
        }

        /// <summary>
        /// Callers can only read this; only viewboxMain_SizeChanged writes it, so it stays 0.0
        /// until the Viewbox is first laid out.
        /// </summary>
        public static DependencyProperty ActualRenderWidthProperty =
            DependencyProperty.Register("ActualRenderWidth", typeof(double), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(
                    0.0));

        public double ActualRenderWidth
        {
            get { return (double)GetValue(ActualRenderWidthProperty); }
            private set { SetValue(ActualRenderWidthProperty, value); }
        }

        public static DependencyProperty ActualRenderHeightProperty =
            DependencyProperty.Register("ActualRenderHeight", typeof(double), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(
                    0.0));

        public double ActualRenderHeight
        {
            get { return (double)GetValue(ActualRenderHeightProperty); }
            private set { SetValue(ActualRenderHeightProperty, value); }
        }

        /// <summary>
        /// Bound in the XAML to the Fill of rectangleZoneLight in gridZone1. Dependency property
        /// defaults are registered once per type, so every instance of the control shares the same
        /// default brush object.
        /// </summary>
        public static DependencyProperty ColourZone1Property =
            DependencyProperty.Register("ColourZone1", typeof(Brush), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(
                new SolidColorBrush(Color.FromRgb(
                        0x00,
                        0xc8,
                        0xff))));

        public Brush ColourZone1
        {
            get { return (Brush)GetValue(ColourZone1Property); }
            set { SetValue(ColourZone1Property, value); }
        }

        /// <summary>
        /// Bound in the XAML to the Fill of rectangleZoneDark in gridZone2, with the same
        /// shared-default behaviour as ColourZone1.
        /// </summary>
        public static DependencyProperty ColourZone2Property =
            DependencyProperty.Register("ColourZone2", typeof(Brush), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(
                new SolidColorBrush(Color.FromRgb(
                        0x00,
                        0x32,
                        0xff))));
                                                    

        public Brush ColourZone2
        {
            get { return (Brush)GetValue(ColourZone2Property); }
            set { SetValue(ColourZone2Property, value); }
        }

        public static DependencyProperty isEnabledZone1Property =
            DependencyProperty.Register("isEnabledZone1", typeof(bool), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(true));

        public bool isEnabledZone1
        {
            get { return (bool)GetValue(isEnabledZone1Property); }
            set { SetValue(isEnabledZone1Property, value); }
        }

        public static DependencyProperty isEnabledZone2Property =
            DependencyProperty.Register("isEnabledZone2", typeof(bool), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(true));

        public bool isEnabledZone2
        {
            get { return (bool)GetValue(isEnabledZone2Property); }
            set { SetValue(isEnabledZone2Property, value); }
        }

        /// <summary>
        /// Bound in the XAML to gridZone1's Visibility, so setting this shows or hides the whole
        /// first zone overlay.
        /// </summary>
        public static DependencyProperty VisibilityZone1Property =
            DependencyProperty.Register("VisibilityZone1", typeof(Visibility), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(Visibility.Visible));

        public Visibility VisibilityZone1
        {
            get { return (Visibility)GetValue(VisibilityZone1Property); }
            set { SetValue(VisibilityZone1Property, value); }
        }

        public static DependencyProperty VisibilityZone2Property =
            DependencyProperty.Register("VisibilityZone2", typeof(Visibility), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(Visibility.Visible));

        public Visibility VisibilityZone2
        {
            get { return (Visibility)GetValue(VisibilityZone2Property); }
            set { SetValue(VisibilityZone2Property, value); }
        }

        /// <summary>
        /// Two-way bound to the slider's Value4. The XAML pairs Value4 and Value3 with zone 1 start
        /// and end, and Value2 and Value1 with zone 2 start and end. The change handler uses the
        /// same pairing when it names the property it reports. With the defaults, Value3 is 10 and
        /// Value4 is 20, a gap of 10 that already meets the default MinZoneSize of 6.
        /// </summary>
        public static DependencyProperty ValueZone1StartProperty =
            DependencyProperty.Register("ValueZone1Start", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(20));

        public int ValueZone1Start
        {
            get { return (int)GetValue(ValueZone1StartProperty); }
            set { SetValue(ValueZone1StartProperty, value); }
        }

        public static DependencyProperty ValueZone1EndProperty =
            DependencyProperty.Register("ValueZone1End", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(10));

        public int ValueZone1End
        {
            get { return (int)GetValue(ValueZone1EndProperty); }
            set { SetValue(ValueZone1EndProperty, value); }
        }

        public static DependencyProperty ValueZone2StartProperty =
            DependencyProperty.Register("ValueZone2Start", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(40));

        public int ValueZone2Start
        {
            get { return (int)GetValue(ValueZone2StartProperty); }
            set { SetValue(ValueZone2StartProperty, value); }
        }

        public static DependencyProperty ValueZone2EndProperty =
            DependencyProperty.Register("ValueZone2End", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(30));

        public int ValueZone2End
        {
            get { return (int)GetValue(ValueZone2EndProperty); }
            set { SetValue(ValueZone2EndProperty, value); }
        }

        public static DependencyProperty ValueMaxProperty =
            DependencyProperty.Register("ValueMax", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(100));

        public int ValueMax
        {
            get { return (int)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        public static DependencyProperty ValueMinProperty =
            DependencyProperty.Register("ValueMin", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(0));

        public int ValueMin
        {
            get { return (int)GetValue(ValueMinProperty); }
            set { SetValue(ValueMinProperty, value); }
        }

        /// <summary>
        /// Direct routing means only handlers attached to this control receive the event. Its
        /// source is the name of the zone property that changed, such as "ValueZone1Start", so
        /// listeners read e.Source or e.OriginalSource to learn which edge moved.
        /// </summary>
        public static readonly RoutedEvent OnValueChangedEvent = EventManager.RegisterRoutedEvent("OnValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexRadarFeedWithZoneSelectorDual));

        public event RoutedEventHandler OnValueChanged
        {
            add { AddHandler(OnValueChangedEvent, value); }
            remove { RemoveHandler(OnValueChangedEvent, value); }
        }

        /// <summary>
        /// Raised from sliderControl_OnMouseEnter with the name of the zone property the hovered
        /// thumb edits as its source, the same string that thumb's value changes report.
        /// </summary>
        public static readonly RoutedEvent OnMouseEnterSliderEvent = EventManager.RegisterRoutedEvent("OnMouseEnterSlider", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexRadarFeedWithZoneSelectorDual));

        public event RoutedEventHandler OnMouseEnterSlider
        {
            add { AddHandler(OnMouseEnterSliderEvent, value); }
            remove { RemoveHandler(OnMouseEnterSliderEvent, value); }
        }

        public static readonly RoutedEvent OnMouseLeaveSliderEvent = EventManager.RegisterRoutedEvent("OnMouseLeaveSlider", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WelnonexRadarFeedWithZoneSelectorDual));

        public event RoutedEventHandler OnMouseLeaveSlider
        {
            add { AddHandler(OnMouseLeaveSliderEvent, value); }
            remove { RemoveHandler(OnMouseLeaveSliderEvent, value); }
        }



        /// <summary>
        /// Minimum gap, in slider value units, kept between Value1 and Value2 and between Value3
        /// and Value4. Edges in different zones are never compared with each other.
        /// </summary>
        public static DependencyProperty MinZoneSizeProperty =
            DependencyProperty.Register("MinZoneSize", typeof(int), typeof(WelnonexRadarFeedWithZoneSelectorDual), new PropertyMetadata(6));

        public int MinZoneSize
        {
            get { return (int)GetValue(MinZoneSizeProperty); }
            set { SetValue(MinZoneSizeProperty, value); }
        }

        public WelnonexRadarFeedWithZoneSelectorDual()
        {
            // Creates radarDisplayBeam, sliderControl and viewboxMain from the XAML and attaches
            // the slider and Viewbox handlers; every other method here depends on those fields.
            InitializeComponent();
        }

        /// <summary>
        /// Sets the bin.
        /// </summary>
        /// <param name="BinNumber">The bin number.</param>
        /// <param name="Strength">The Strength as a percentage, between 0 and 100 inclusive.</param>
        public void BinSet(int BinNumber, int Strength)
        {
            // Forwarded unchanged to the radar feed element; bin number and strength are not
            // range-checked here.
            radarDisplayBeam.BinSet(BinNumber, Strength);
        }

        /// <summary>
        /// Causes a clear of the lastSet value in a bin.
        /// </summary>
        /// <param name="BinNumber">The bin number.</param>
        public void BinClear(int BinNumber)
        {
            // Forwarded unchanged to the radar feed element, like BinSet.
            radarDisplayBeam.BinClear(BinNumber);
        }

        #region Event Handlers
        private void sliderControl_OnValueChanged(object sender, RoutedEventArgs e)
        {
            // The slider puts the key of the value that changed in OriginalSource. The soft cast
            // turns any non-string source into null, which falls through to the default case and
            // is ignored.
            string eventKey = e.OriginalSource as string;
            // Changes that arrive while the control is not loaded, such as initial binding
            // updates, are neither clamped nor reported.
            if (this.IsLoaded)
            {
                switch (eventKey)
                {
                    case "Value1":
                        // Example with MinZoneSize 6: Value1 dragged to 37 while Value2 is 40
                        // gives 43 > 40, so Value1 is pulled back to 34. A gap of exactly 6 is
                        // allowed.
                        if (sliderControl.Value1 + MinZoneSize > sliderControl.Value2)
                        {
                            sliderControl.Value1 = sliderControl.Value2 - MinZoneSize;
                        }
                        // Raised whether or not clamping happened. The source string is the zone
                        // property that Value1 is bound to in the XAML, not the slider's own key.
                        this.RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, "ValueZone2End"));
                        break;
                    case "Value2":
                        // Mirror of the Value1 case: here the upper thumb is pushed up, so the
                        // value that changed is always the one corrected. Example: Value1 is 30
                        // and Value2 is dragged to 33, giving 27 < 30, so Value2 becomes 36.
                        if (sliderControl.Value2 - MinZoneSize < sliderControl.Value1)
                        {
                            sliderControl.Value2 = sliderControl.Value1 + MinZoneSize;
                        }
                        this.RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, "ValueZone2Start"));
                        break;
                    case "Value3":
                        // Same rule for the zone 1 pair, with Value3 held at least MinZoneSize
                        // below Value4.
                        if (sliderControl.Value3 + MinZoneSize > sliderControl.Value4)
                        {
                            sliderControl.Value3 = sliderControl.Value4 - MinZoneSize;
                        }
                        this.RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, "ValueZone1End"));
                        break;
                    case "Value4":
                        if (sliderControl.Value4 - MinZoneSize < sliderControl.Value3)
                        {
                            sliderControl.Value4 = sliderControl.Value3 + MinZoneSize;
                        }
                        this.RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, "ValueZone1Start"));
                        break;
                    default:
                        break;
                }
            }
        }

        private void viewboxMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every Viewbox size change, so the render properties follow resizes.
            ActualRenderWidth = viewboxMain.ActualWidth;
            ActualRenderHeight = viewboxMain.ActualHeight;
        }

        private void sliderControl_OnMouseEnter(object sender, RoutedEventArgs e)
        {
            // Unlike the value handler, this uses a hard cast: a non-string OriginalSource throws
            // InvalidCastException, while a null source reaches the default case.
            string eventKey = (string)e.OriginalSource;
            // Maps thumb names to the same zone property names the value handler uses, so hover
            // and change events for one thumb carry the same source string. This handler is not
            // gated on IsLoaded.
            switch (eventKey)
            {
                case "slider1":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseEnterSliderEvent, "ValueZone2End"));
                    break;
                case "slider2":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseEnterSliderEvent, "ValueZone2Start"));
                    break;
                case "slider3":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseEnterSliderEvent, "ValueZone1End"));
                    break;
                case "slider4":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseEnterSliderEvent, "ValueZone1Start"));
                    break;
                default:
                    break;
            }
        }

        private void sliderControl_OnMouseLeave(object sender, RoutedEventArgs e)
        {
            string eventKey = (string)e.OriginalSource;
            // Uses the identical mapping, so listeners can pair each leave with its enter by
            // source string.
            switch (eventKey)
            {
                case "slider1":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseLeaveSliderEvent, "ValueZone2End"));
                    break;
                case "slider2":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseLeaveSliderEvent, "ValueZone2Start"));
                    break;
                case "slider3":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseLeaveSliderEvent, "ValueZone1End"));
                    break;
                case "slider4":
                    this.RaiseEvent(new RoutedEventArgs(OnMouseLeaveSliderEvent, "ValueZone1Start"));
                    break;
                default:
                    break;
            }
        }
        #endregion

    }
}
