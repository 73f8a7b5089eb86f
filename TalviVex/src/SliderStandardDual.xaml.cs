/*
 * A whole-number range picker: two sliders overlap in one grid, share the range ValueMin to
 * ValueMax and bind two-way to the int properties Value1 and Value2. A change to either value,
 * whether set in code or produced by dragging, goes through OnValuePropertyChanged and raises
 * OnValueChanged with the property's name. Thumb drags raise OnThumbDragged on every step. The
 * mouse enter and leave handlers adjust z-index so the slider under the mouse is drawn on top.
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
    /// Interaction logic for SliderStandardDual.xaml
    /// </summary>
    public partial class SliderStandardDual : UserControl
    {
        #region Properties

        public static DependencyProperty IsEnabledSlider1Property = DependencyProperty.Register("IsEnabledSlider1", typeof(Boolean), typeof(SliderStandardDual), new PropertyMetadata(true));
        public bool IsEnabledSlider1
        {
            get { return (bool)GetValue(IsEnabledSlider1Property); }
            set { SetValue(IsEnabledSlider1Property, value); }
        }

        /// <summary>
        /// Bound to slider2.IsEnabled and true by default; false freezes the second thumb while the
        /// first stays usable.
        /// </summary>
        public static DependencyProperty IsEnabledSlider2Property = DependencyProperty.Register("IsEnabledSlider2", typeof(Boolean), typeof(SliderStandardDual), new PropertyMetadata(true));
        public bool IsEnabledSlider2
        {
            get { return (bool)GetValue(IsEnabledSlider2Property); }
            set { SetValue(IsEnabledSlider2Property, value); }
        }

        public static DependencyProperty VisibilitySlider1Property = DependencyProperty.Register("VisibilitySlider1", typeof(Visibility), typeof(SliderStandardDual), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilitySlider1
        {
            get { return (System.Windows.Visibility)GetValue(VisibilitySlider1Property); }
            set { SetValue(VisibilitySlider1Property, value); }
        }

        /// <summary>
        /// Bound to slider2.Visibility; hiding it leaves a single-thumb slider on the same track.
        /// </summary>
        public static DependencyProperty VisibilitySlider2Property = DependencyProperty.Register("VisibilitySlider2", typeof(Visibility), typeof(SliderStandardDual), new PropertyMetadata(Visibility.Visible));
        public Visibility VisibilitySlider2
        {
            get { return (System.Windows.Visibility)GetValue(VisibilitySlider2Property); }
            set { SetValue(VisibilitySlider2Property, value); }
        }

        public static DependencyProperty ValueMaxProperty = DependencyProperty.Register("ValueMax", typeof(int), typeof(SliderStandardDual), new PropertyMetadata(100));
        public int ValueMax
        {
            get { return (int)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        /// <summary>
        /// The shared Minimum of both sliders; with its default of 0, the range starts as 0 to 100.
        /// </summary>
        public static DependencyProperty ValueMinProperty = DependencyProperty.Register("ValueMin", typeof(int), typeof(SliderStandardDual), new PropertyMetadata(0));
        public int ValueMin
        {
            get { return (int)GetValue(ValueMinProperty); }
            set { SetValue(ValueMinProperty, value); }
        }

        /// <summary>
        /// This property is an int while Slider.Value is a double, so the two-way binding converts
        /// each dragged value to a whole number before storing it here.
        /// </summary>
        public static DependencyProperty Value1Property = DependencyProperty.Register("Value1", typeof(int), typeof(SliderStandardDual), new PropertyMetadata(10,OnValuePropertyChanged));
        public int Value1
        {
            get { return (int)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }


        /// <summary>
        /// Defaults to 20, giving a starting span of 10 to 20; no code keeps it above Value1.
        /// </summary>
        public static DependencyProperty Value2Property = DependencyProperty.Register("Value2", typeof(int), typeof(SliderStandardDual), new PropertyMetadata(20, OnValuePropertyChanged));
        public int Value2
        {
            get { return (int)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }
        #endregion



        #region Control Events
        public static readonly RoutedEvent OnValueChangedEvent = EventManager.RegisterRoutedEvent("OnValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderStandardDual));
        public event RoutedEventHandler OnValueChanged
        {
            add { AddHandler(OnValueChangedEvent, value); }
            remove { RemoveHandler(OnValueChangedEvent, value); }
        }

        /// <summary>
        /// Direct routing, like OnValueChanged, so it reaches only handlers on this control.
        /// </summary>
        public static readonly RoutedEvent OnThumbDraggedEvent = EventManager.RegisterRoutedEvent("OnThumbDragged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderStandardDual));
        public event RoutedEventHandler OnThumbDragged
        {
            add { AddHandler(OnThumbDraggedEvent, value); }
            remove { RemoveHandler(OnThumbDraggedEvent, value); }
        }

        #endregion

        #region Constructor

        public SliderStandardDual()
        {
            InitializeComponent();
        }
        #endregion

        #region Private methods
        private void Slider_MouseEnter(object sender, MouseEventArgs e)
        {
            // Setting 5 outranks the 1 and 2 that Slider_MouseLeave assigns, so the hovered slider
            // draws over the other and its thumb can be reached where both overlap.
            Panel.SetZIndex((sender as Slider), 5);
        }
        private void Slider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsLoaded == false)
                return;

            Panel.SetZIndex((sender as Slider), 5);
            // Keyed by z-index so that sorting the keys ranks the sliders; the slider just left
            // holds 5 and sorts last.
            Dictionary<int, Slider> slidersByZIndex = new Dictionary<int, Slider>();
            slidersByZIndex.Add(Panel.GetZIndex(slider1), slider1);
            slidersByZIndex.Add(Panel.GetZIndex(slider2), slider2);
            int i = 1;
            // Example: slider1 is at 1 and slider2 at 2, and the mouse leaves slider1, which is
            // now at 5. The order is slider2 then slider1, so slider2 gets 1 and slider1 gets 2,
            // and slider1 stays in front.
            foreach (var item in slidersByZIndex.OrderBy(entry => entry.Key))
            {
                Panel.SetZIndex(item.Value, i);
                i++;
            }
        }

        /// <summary>
        /// Called for both value properties; passing e.Property.Name as the source lets handlers
        /// check whether "Value1" or "Value2" changed.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SliderStandardDual)d).RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, e.Property.Name));
        }

        /// <summary>
        /// Forwards each DragDelta, so handlers are called repeatedly during a single drag, with
        /// the dragged Thumb as the source.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(OnThumbDraggedEvent, e.OriginalSource));
        }
        #endregion
    }
}
