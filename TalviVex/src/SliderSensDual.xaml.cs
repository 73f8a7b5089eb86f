/*
 * Hosts two overlapping sliders over one track and exposes their positions as Value1 and Value2
 * within ValueMin to ValueMax. It shades the track before Value1 and after Value2. A property
 * change to either value raises OnValueChanged, and each thumb drag step raises OnThumbDragged.
 * Both are direct routed events, so only handlers attached to this control receive them. Mouse
 * enter and leave reorder the sliders' z-index so the hovered one takes input where the thumbs
 * overlap. Setting Highlight plays a red storyboard once, and the flag clears itself when the
 * storyboard completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace TalviVex
{
    public partial class SliderSensDual : UserControl
    {

        //--------------------------------------------------
        #region Dependency Properties

        public static DependencyProperty IsEnabledSlider1Property = DependencyProperty.Register("IsEnabledSlider1", typeof(Boolean),
            typeof(SliderSensDual), new PropertyMetadata(true));
        public bool IsEnabledSlider1
        {
            get { return (bool)GetValue(IsEnabledSlider1Property); }
            set { SetValue(IsEnabledSlider1Property, value); }
        }

        public static DependencyProperty IsEnabledSlider2Property = DependencyProperty.Register("IsEnabledSlider2", typeof(Boolean),
            typeof(SliderSensDual), new PropertyMetadata(true));
        public bool IsEnabledSlider2
        {
            get { return (bool)GetValue(IsEnabledSlider2Property); }
            set { SetValue(IsEnabledSlider2Property, value); }
        }

        public static DependencyProperty VisibilitySlider1Property = DependencyProperty.Register("VisibilitySlider1", typeof(Visibility),
            typeof(SliderSensDual), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilitySlider1
        {
            get { return (Visibility)GetValue(VisibilitySlider1Property); }
            set { SetValue(VisibilitySlider1Property, value); }
        }

        public static DependencyProperty VisibilitySlider2Property = DependencyProperty.Register("VisibilitySlider2", typeof(Visibility),
            typeof(SliderSensDual), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilitySlider2
        {
            get { return (Visibility)GetValue(VisibilitySlider2Property); }
            set { SetValue(VisibilitySlider2Property, value); }
        }

        public static DependencyProperty ValueMaxProperty = DependencyProperty.Register("ValueMax", typeof(int),
            typeof(SliderSensDual), new PropertyMetadata(100));
        public int ValueMax
        {
            get { return (int)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        public static DependencyProperty ValueMinProperty = DependencyProperty.Register("ValueMin", typeof(int),
            typeof(SliderSensDual), new PropertyMetadata(0));
        public int ValueMin
        {
            get { return (int)GetValue(ValueMinProperty); }
            set { SetValue(ValueMinProperty, value); }
        }

        /// <summary>
        /// Value1 and Value2 share one change callback; their defaults of 10 and 20 start the range
        /// with Value1 below Value2.
        /// </summary>
        public static DependencyProperty Value1Property = DependencyProperty.Register("Value1", typeof(int),
            typeof(SliderSensDual), new PropertyMetadata(10, OnValuePropertyChanged));
        public int Value1
        {
            get { return (int)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }

        public static DependencyProperty Value2Property = DependencyProperty.Register("Value2", typeof(int),
            typeof(SliderSensDual), new PropertyMetadata(20, OnValuePropertyChanged));
        public int Value2
        {
            get { return (int)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }

        /// <summary>
        /// Direct routing delivers the event only to handlers attached on this control; it never
        /// bubbles to parent elements.
        /// </summary>
        public static readonly RoutedEvent OnValueChangedEvent = EventManager.RegisterRoutedEvent("OnValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderSensDual));
        public event RoutedEventHandler OnValueChanged
        {
            add { AddHandler(OnValueChangedEvent, value); }
            remove { RemoveHandler(OnValueChangedEvent, value); }
        }

        /// <summary>
        /// Raised on every drag step, not just when the drag completes, so a handler runs many
        /// times during a single drag.
        /// </summary>
        public static readonly RoutedEvent OnThumbDraggedEvent = EventManager.RegisterRoutedEvent("OnThumbDragged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderSensDual));
        public event RoutedEventHandler OnThumbDragged
        {
            add { AddHandler(OnThumbDraggedEvent, value); }
            remove { RemoveHandler(OnThumbDraggedEvent, value); }
        }


        public static DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight", typeof(Boolean),
            typeof(SliderSensDual), new PropertyMetadata(false, OnHighlightPropertyChanged));
        public bool Highlight
        {
            get { return (bool)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }
        /// <summary>
        /// Only a change to true on a loaded control starts the flash. The reset to false on
        /// completion re-enters here and does nothing, so setting Highlight to true again replays
        /// the flash.
        /// </summary>
        private static void OnHighlightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensDual control = (SliderSensDual)d;    
            if (control.IsLoaded && control.Highlight)
            {
                control.StoryboardRedHighlightBar.Begin();
            }
        }
        #endregion

        //--------------------------------------------------
        #region Constructor

        Storyboard StoryboardRedHighlightBar;
        /// <summary>
        /// Looks up the flash storyboard by key once, after InitializeComponent, and keeps it for
        /// the Highlight callback. Its Completed handler sets Highlight back to false, so a later
        /// true is seen as a change and triggers the callback.
        /// </summary>
        public SliderSensDual()
        {
            this.InitializeComponent();
            StoryboardRedHighlightBar = (Storyboard)this.FindResource("StoryboardRedHighlightBar");
            StoryboardRedHighlightBar.Completed += (object d, EventArgs e) => { this.Highlight = false; };
        }
        #endregion

        //--------------------------------------------------
        #region Events

        private void Slider_MouseEnter(object sender, MouseEventArgs e)
        {
            // Lifts the hovered slider above the other, whose z-index stays at 1 or 2, so its
            // thumb gets the mouse where the two thumbs overlap.
            Panel.SetZIndex(sender as Slider, 5);
        }

        private void Slider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsLoaded)
            {
                // do this in case dragging was finished outside of control
                Panel.SetZIndex(sender as Slider, 5);

                // set zindex of sliders correctly
                Dictionary<int, Slider> dSlidersWithZIndex = new Dictionary<int, Slider>();
                // Renumbers the two z-indices to 1 and 2 in their current order, so the slider
                // just left, still at 5, ends on top. For example, with slider1 at 1 and slider2
                // at 2, leaving slider1 gives slider1 5, then slider2 becomes 1 and slider1
                // becomes 2.
                dSlidersWithZIndex.Add(Panel.GetZIndex(slider1), slider1);
                dSlidersWithZIndex.Add(Panel.GetZIndex(slider2), slider2);
                int n = 1;
                foreach (KeyValuePair<int, Slider> kvp1 in dSlidersWithZIndex.OrderBy(i => i.Key))
                {
                    Panel.SetZIndex(kvp1.Value, n);
                    n = n + 1;
                }
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensDual control = (SliderSensDual)d;
            // The changed property's name, Value1 or Value2, is passed as the event source so a
            // handler can tell which end of the range moved.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SliderSensDual.OnValueChangedEvent, e.Property.Name);
            control.RaiseEvent(newEventArgs);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Forwards the drag's original source, the thumb being dragged, as the source of the
            // new event.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(OnThumbDraggedEvent, e.OriginalSource);
            this.RaiseEvent(newEventArgs);
        }

        #endregion

        //--------------------------------------------------
        #region Working with visuals

        private void UpdateLowerUpperGUILimits()
        {
            // Both shaded widths are proportional to the track width. With ActualWidth 200,
            // ValueMin 1, ValueMax 100, Value1 10 and Value2 20, the start gets 2 * (10 - 1 + 1) =
            // 20 and the end gets 2 * (80 + 8) = 176.
            double maxvalue = this.ValueMax;
            double value1 = this.Value1;
            double value2 = this.Value2;
            // Skipped while the track has no width yet; the loaded and value-changed handlers call
            // this again once layout has run.
            if (TrackBackground.ActualWidth > 0)
            {
                TrackBackgroundStart.Width = TrackBackground.ActualWidth / maxvalue * (value1 - this.ValueMin + 0.1 * value1); // some small additive value to start filling earlier
                TrackBackgroundEnd.Width = TrackBackground.ActualWidth / maxvalue * (maxvalue - value2 + 0.1 * (maxvalue - value2));
            }
        }

        /// <summary>
        /// Runs once the slider is loaded, so the first shading can use a measured track width.
        /// </summary>
        private void slider_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLowerUpperGUILimits();
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateLowerUpperGUILimits();
        }
        #endregion
    }
}
