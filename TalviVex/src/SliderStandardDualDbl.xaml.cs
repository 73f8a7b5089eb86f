/*
 * Two sliders stacked in one grid share the range ValueMin to ValueMax and bind their values
 * two-way to Value1 and Value2, so dragging a thumb writes a fraction into the matching property.
 * Every change to either value, whether from code or from a drag, passes through
 * OnValuePropertyChanged, which raises OnValueChanged with the property's name. Each thumb
 * movement also raises OnThumbDragged, and the mouse handlers reorder z-index so the hovered
 * slider comes to the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;



namespace TalviVex
{
    /// <summary>
    /// Interaction logic for SliderStandardDualDbl.xaml
    /// </summary>
    public partial class SliderStandardDualDbl : UserControl
    {
        #region Properties

        /// <summary>
        /// Bound to slider1.IsEnabled; false keeps the thumb on screen but makes it ignore input.
        /// </summary>
        public static DependencyProperty IsEnabledSlider1Property = DependencyProperty.Register("IsEnabledSlider1", typeof(Boolean), typeof(SliderStandardDualDbl), new PropertyMetadata(true));
        public bool IsEnabledSlider1
        {
            get { return (bool)GetValue(IsEnabledSlider1Property); }
            set { SetValue(IsEnabledSlider1Property, value); }
        }

        public static DependencyProperty IsEnabledSlider2Property = DependencyProperty.Register("IsEnabledSlider2", typeof(Boolean), typeof(SliderStandardDualDbl), new PropertyMetadata(true));
        public bool IsEnabledSlider2
        {
            get { return (bool)GetValue(IsEnabledSlider2Property); }
            set { SetValue(IsEnabledSlider2Property, value); }
        }

        public static DependencyProperty VisibilitySlider1Property = DependencyProperty.Register("VisibilitySlider1", typeof(Visibility), typeof(SliderStandardDualDbl), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilitySlider1
        {
            get { return (System.Windows.Visibility)GetValue(VisibilitySlider1Property); }
            set { SetValue(VisibilitySlider1Property, value); }
        }

        public static DependencyProperty VisibilitySlider2Property = DependencyProperty.Register("VisibilitySlider2", typeof(Visibility), typeof(SliderStandardDualDbl), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilitySlider2
        {
            get { return (System.Windows.Visibility)GetValue(VisibilitySlider2Property); }
            set { SetValue(VisibilitySlider2Property, value); }
        }

        /// <summary>
        /// The shared Maximum of both sliders; it is an int although the values are fractions, so
        /// the range always ends on a whole number.
        /// </summary>
        public static DependencyProperty ValueMaxProperty = DependencyProperty.Register("ValueMax", typeof(int), typeof(SliderStandardDualDbl), new PropertyMetadata(100));
        public int ValueMax
        {
            get { return (int)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        public static DependencyProperty ValueMinProperty = DependencyProperty.Register("ValueMin", typeof(int), typeof(SliderStandardDualDbl), new PropertyMetadata(0));
        public int ValueMin
        {
            get { return (int)GetValue(ValueMinProperty); }
            set { SetValue(ValueMinProperty, value); }
        }

        /// <summary>
        /// Two-way bound to slider1.Value, so a drag stores values such as 12.37 here. The callback
        /// runs only when the value actually changes, so the default 10.0 raises no event.
        /// </summary>
        public static DependencyProperty Value1Property = DependencyProperty.Register("Value1", typeof(double), typeof(SliderStandardDualDbl), new PropertyMetadata(10.0,OnValuePropertyChanged));
        public double Value1
        {
            get { return (double)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }


        /// <summary>
        /// Set independently of Value1; nothing here orders the two, so either can be the larger.
        /// </summary>
        public static DependencyProperty Value2Property = DependencyProperty.Register("Value2", typeof(double), typeof(SliderStandardDualDbl), new PropertyMetadata(20.0,OnValuePropertyChanged));
        public double Value2
        {
            get { return (double)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }

        #endregion



        #region Control Events
        /// <summary>
        /// Direct routing: only handlers attached to this control run, and the event does not
        /// bubble to its parents.
        /// </summary>
        public static readonly RoutedEvent OnValueChangedEvent = EventManager.RegisterRoutedEvent("OnValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderStandardDualDbl));
        public event RoutedEventHandler OnValueChanged
        {
            add { AddHandler(OnValueChangedEvent, value); }
            remove { RemoveHandler(OnValueChangedEvent, value); }
        }

        public static readonly RoutedEvent OnThumbDraggedEvent = EventManager.RegisterRoutedEvent("OnThumbDragged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderStandardDualDbl));
        public event RoutedEventHandler OnThumbDragged
        {
            add { AddHandler(OnThumbDraggedEvent, value); }
            remove { RemoveHandler(OnThumbDraggedEvent, value); }
        }

        #endregion

        #region Constructor

        public SliderStandardDualDbl()
        {
            InitializeComponent();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Lifting the hovered slider to 5, above the 1 and 2 the leave handler hands out, draws
        /// its thumb over the other where the two overlap.
        /// </summary>
        private void Slider_MouseEnter(object sender, MouseEventArgs e)
        {
            Panel.SetZIndex((sender as Slider), 5);
        }
        private void Slider_MouseLeave(object sender, MouseEventArgs e)
        {
            // Before the control is loaded, the mouse leaving changes no z-order.
            if (this.IsLoaded == false)
                return;

            Panel.SetZIndex((sender as Slider), 5);
            Dictionary<int, Slider> slidersByZIndex = new Dictionary<int, Slider>();
            slidersByZIndex.Add(Panel.GetZIndex(slider1), slider1);
            slidersByZIndex.Add(Panel.GetZIndex(slider2), slider2);
            int i = 1;
            // Example: both sliders start at 0, and the mouse enters and leaves slider1, giving
            // key 5 for slider1 and key 0 for slider2. Ascending order sets slider2 to 1 and
            // slider1 to 2, so the slider just left stays in front until the other is hovered.
            foreach (var item in slidersByZIndex.OrderBy(entry => entry.Key))
            {
                Panel.SetZIndex(item.Value, i);
                i++;
            }
        }

        /// <summary>
        /// Serves both Value1 and Value2. The event's source is the property name, "Value1" or
        /// "Value2", so one handler can tell which bound moved.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SliderStandardDualDbl)d).RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, e.Property.Name));
        }

        /// <summary>
        /// Runs on every movement step of either thumb, so one drag raises many events; the source
        /// passed on is the dragged Thumb.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(OnThumbDraggedEvent, e.OriginalSource));
        }
        #endregion
    }
}
