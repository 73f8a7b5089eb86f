/*
 * Runs four vertical sliders stacked in one grid cell. Each slider is two-way bound to one of the
 * integer properties Value1 to Value4, and all four share the ValueMin to ValueMax range. When a
 * value or the range changes, when the control loads, or when a slider becomes visible,
 * UpdateArrowPosition turns that pointer's value into a vertical offset and stores it in the
 * matching PositionArrow property. Host settings reach the sliders through the markup bindings,
 * and changes go back to the host through four direct routed events. The mouse handlers reorder
 * the sliders' Z-index so the pointer hovered last stays drawn on top.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TalviVex
{
    /// <summary>
    /// Interaction logic for SliderWithArrows.xaml
    /// </summary>
    public partial class SliderWithArrows : UserControl
    {
        #region Class properties (DPs)

        /// <summary>
        /// Vertical offset of pointer 1, measured down from the top of its slider in
        /// device-independent units. The private setter keeps the CLR property read-only from
        /// outside, and in this class only UpdateArrowPosition assigns it. It stays at its default
        /// 0.0 until the first recalculation.
        /// </summary>
        public double PositionArrow1
        {
            get { return (double)GetValue(PositionArrow1Property); }
            private set { SetValue(PositionArrow1Property, value); }
        }

        // Using a DependencyProperty as the backing store for PositionArrow1.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PositionArrow1Property =
            DependencyProperty.Register("PositionArrow1", typeof(double), typeof(SliderWithArrows), new PropertyMetadata(0.0));


        /// <summary>
        /// Works like PositionArrow1 but for pointer 2, derived from Value2 and slider2's height.
        /// </summary>
        public double PositionArrow2
        {
            get { return (double)GetValue(PositionArrow2Property); }
            private set { SetValue(PositionArrow2Property, value); }
        }

        // Using a DependencyProperty as the backing store for PositionArrow2.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PositionArrow2Property =
            DependencyProperty.Register("PositionArrow2", typeof(double), typeof(SliderWithArrows), new PropertyMetadata(0.0));


        public double PositionArrow3
        {
            get { return (double)GetValue(PositionArrow3Property); }
            private set { SetValue(PositionArrow3Property, value); }
        }

        // Using a DependencyProperty as the backing store for PositionArrow3.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PositionArrow3Property =
            DependencyProperty.Register("PositionArrow3", typeof(double), typeof(SliderWithArrows), new PropertyMetadata(0.0));


        public double PositionArrow4
        {
            get { return (double)GetValue(PositionArrow4Property); }
            private set { SetValue(PositionArrow4Property, value); }
        }

        // Using a DependencyProperty as the backing store for PositionArrow4.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PositionArrow4Property =
            DependencyProperty.Register("PositionArrow4", typeof(double), typeof(SliderWithArrows), new PropertyMetadata(0.0));




        /// <summary>
        /// Bound to slider1.IsEnabled in the markup, so false stops pointer 1 from being dragged
        /// but still shows it; defaults to true.
        /// </summary>
        public bool IsEnabledArrow1
        {
            get { return (bool)GetValue(IsEnabledArrow1Property); }
            set { SetValue(IsEnabledArrow1Property, value); }
        }

        // Using a DependencyProperty as the backing store for IsEnabledArrow1.  This enables animation, styling, binding, etc...
        public static DependencyProperty IsEnabledArrow1Property =
            DependencyProperty.Register("IsEnabledArrow1", typeof(bool), typeof(SliderWithArrows), new PropertyMetadata(true));

        /// <summary>
        /// Like IsEnabledArrow1, but feeds slider2; the third and fourth properties feed slider3
        /// and slider4.
        /// </summary>
        public bool IsEnabledArrow2
        {
            get { return (bool)GetValue(IsEnabledArrow2Property); }
            set { SetValue(IsEnabledArrow2Property, value); }
        }

        // Using a DependencyProperty as the backing store for IsEnabledArrow2.  This enables animation, styling, binding, etc...
        public static DependencyProperty IsEnabledArrow2Property =
            DependencyProperty.Register("IsEnabledArrow2", typeof(bool), typeof(SliderWithArrows), new PropertyMetadata(true));

        public bool IsEnabledArrow3
        {
            get { return (bool)GetValue(IsEnabledArrow3Property); }
            set { SetValue(IsEnabledArrow3Property, value); }
        }

        // Using a DependencyProperty as the backing store for IsEnabledArrow3.  This enables animation, styling, binding, etc...
        public static DependencyProperty IsEnabledArrow3Property =
            DependencyProperty.Register("IsEnabledArrow3", typeof(bool), typeof(SliderWithArrows), new PropertyMetadata(true));

        public bool IsEnabledArrow4
        {
            get { return (bool)GetValue(IsEnabledArrow4Property); }
            set { SetValue(IsEnabledArrow4Property, value); }
        }

        // Using a DependencyProperty as the backing store for IsEnabledArrow4.  This enables animation, styling, binding, etc...
        public static DependencyProperty IsEnabledArrow4Property =
            DependencyProperty.Register("IsEnabledArrow4", typeof(bool), typeof(SliderWithArrows), new PropertyMetadata(true));




        /// <summary>
        /// Overlay brush for pointer 1, defaulting to a transparent solid brush. That default
        /// instance lives in the property metadata, so every control shares the one brush until a
        /// value is set.
        /// </summary>
        public Brush ColourOverlayArrow1
        {
            get { return (Brush)GetValue(ColourOverlayArrow1Property); }
            set { SetValue(ColourOverlayArrow1Property, value); }
        }

        // Using a DependencyProperty as the backing store for ColourOverlayArrow1.  This enables animation, styling, binding, etc...
        public static DependencyProperty ColourOverlayArrow1Property =
            DependencyProperty.Register("ColourOverlayArrow1", typeof(Brush), typeof(SliderWithArrows), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public Brush ColourOverlayArrow2
        {
            get { return (Brush)GetValue(ColourOverlayArrow2Property); }
            set { SetValue(ColourOverlayArrow2Property, value); }
        }

        // Using a DependencyProperty as the backing store for ColourOverlayArrow2.  This enables animation, styling, binding, etc...
        public static DependencyProperty ColourOverlayArrow2Property =
            DependencyProperty.Register("ColourOverlayArrow2", typeof(Brush), typeof(SliderWithArrows), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public Brush ColourOverlayArrow3
        {
            get { return (Brush)GetValue(ColourOverlayArrow3Property); }
            set { SetValue(ColourOverlayArrow3Property, value); }
        }

        // Using a DependencyProperty as the backing store for ColourOverlayArrow3.  This enables animation, styling, binding, etc...
        public static DependencyProperty ColourOverlayArrow3Property =
            DependencyProperty.Register("ColourOverlayArrow3", typeof(Brush), typeof(SliderWithArrows), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public Brush ColourOverlayArrow4
        {
            get { return (Brush)GetValue(ColourOverlayArrow4Property); }
            set { SetValue(ColourOverlayArrow4Property, value); }
        }

        // Using a DependencyProperty as the backing store for ColourOverlayArrow4.  This enables animation, styling, binding, etc...
        public static DependencyProperty ColourOverlayArrow4Property =
            DependencyProperty.Register("ColourOverlayArrow4", typeof(Brush), typeof(SliderWithArrows), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        /// <summary>
        /// Bound to slider1.Visibility. A change that flips the slider's IsVisible reaches
        /// slider_IsVisibleChanged, which recomputes the offset when the slider is shown and always
        /// raises VisibilityArrowChanged.
        /// </summary>
        public Visibility VisibilityArrow1
        {
            get { return (Visibility)GetValue(VisibilityArrow1Property); }
            set { SetValue(VisibilityArrow1Property, value); }
        }

        // Using a DependencyProperty as the backing store for VisibilityArrow1.  This enables animation, styling, binding, etc...
        public static DependencyProperty VisibilityArrow1Property =
            DependencyProperty.Register("VisibilityArrow1", typeof(Visibility), typeof(SliderWithArrows), new PropertyMetadata(Visibility.Visible));

        public Visibility VisibilityArrow2
        {
            get { return (Visibility)GetValue(VisibilityArrow2Property); }
            set { SetValue(VisibilityArrow2Property, value); }
        }

        // Using a DependencyProperty as the backing store for VisibilityArrow2.  This enables animation, styling, binding, etc...
        public static DependencyProperty VisibilityArrow2Property =
            DependencyProperty.Register("VisibilityArrow2", typeof(Visibility), typeof(SliderWithArrows), new PropertyMetadata(Visibility.Visible));

        public Visibility VisibilityArrow3
        {
            get { return (Visibility)GetValue(VisibilityArrow3Property); }
            set { SetValue(VisibilityArrow3Property, value); }
        }

        // Using a DependencyProperty as the backing store for VisibilityArrow3.  This enables animation, styling, binding, etc...
        public static DependencyProperty VisibilityArrow3Property =
            DependencyProperty.Register("VisibilityArrow3", typeof(Visibility), typeof(SliderWithArrows), new PropertyMetadata(Visibility.Visible));

        public Visibility VisibilityArrow4
        {
            get { return (Visibility)GetValue(VisibilityArrow4Property); }
            set { SetValue(VisibilityArrow4Property, value); }
        }

        // Using a DependencyProperty as the backing store for VisibilityArrow4.  This enables animation, styling, binding, etc...
        public static DependencyProperty VisibilityArrow4Property =
            DependencyProperty.Register("VisibilityArrow4", typeof(Visibility), typeof(SliderWithArrows), new PropertyMetadata(Visibility.Visible));



        /// <summary>
        /// Upper end of the range, shared by all four sliders through their Maximum bindings;
        /// defaults to 100. A change recomputes every position via OnValueConstraintChanged.
        /// ValueMax minus ValueMin is the divisor in UpdateArrowPosition, so equal ends divide by
        /// zero, which in double arithmetic gives an infinite or NaN offset instead of an
        /// exception.
        /// </summary>
        public int ValueMax
        {
            get { return (int)GetValue(ValueMaxProperty); }
            set { SetValue(ValueMaxProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ValueMax.  This enables animation, styling, binding, etc...
        public static DependencyProperty ValueMaxProperty =
            DependencyProperty.Register("ValueMax", typeof(int), typeof(SliderWithArrows), new PropertyMetadata(100, new PropertyChangedCallback(OnValueConstraintChanged)));

        /// <summary>
        /// Lower end of the shared range, defaulting to 0. A change also goes through
        /// OnValueConstraintChanged, so every pointer is repositioned.
        /// </summary>
        public int ValueMin
        {
            get { return (int)GetValue(ValueMinProperty); }
            set { SetValue(ValueMinProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ValueMin.  This enables animation, styling, binding, etc...
        public static DependencyProperty ValueMinProperty =
            DependencyProperty.Register("ValueMin", typeof(int), typeof(SliderWithArrows), new PropertyMetadata(0, new PropertyChangedCallback(OnValueConstraintChanged)));



        /// <summary>
        /// Value of pointer 1, defaulting to 10. It is two-way bound to slider1.Value, so a drag
        /// writes it and a host assignment moves the thumb. The slider snaps to whole ticks of 1,
        /// so dragged values fit this int property. Every change runs OnValuePropertyChanged, but
        /// the default value does not, which is why Loaded computes the first offsets.
        /// </summary>
        public int Value1
        {
            get { return (int)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }

        // Using a DependencyProperty as the backing store for Value1.  This enables animation, styling, binding, etc...
        public static DependencyProperty Value1Property =
            DependencyProperty.Register("Value1", typeof(int), typeof(SliderWithArrows), new PropertyMetadata(10, new PropertyChangedCallback(OnValuePropertyChanged)));

        /// <summary>
        /// Defaults to 20, and Value3 and Value4 default to 30 and 40. With the default 0 to 100
        /// range, the four pointers therefore start at distinct heights. All four share one change
        /// callback, which tells them apart by property name.
        /// </summary>
        public int Value2
        {
            get { return (int)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }

        // Using a DependencyProperty as the backing store for Value2.  This enables animation, styling, binding, etc...
        public static DependencyProperty Value2Property =
            DependencyProperty.Register("Value2", typeof(int), typeof(SliderWithArrows), new PropertyMetadata(20, new PropertyChangedCallback(OnValuePropertyChanged)));

        public int Value3
        {
            get { return (int)GetValue(Value3Property); }
            set { SetValue(Value3Property, value); }
        }

        // Using a DependencyProperty as the backing store for Value3.  This enables animation, styling, binding, etc...
        public static DependencyProperty Value3Property =
            DependencyProperty.Register("Value3", typeof(int), typeof(SliderWithArrows), new PropertyMetadata(30, new PropertyChangedCallback(OnValuePropertyChanged)));

        public int Value4
        {
            get { return (int)GetValue(Value4Property); }
            set { SetValue(Value4Property, value); }
        }

        // Using a DependencyProperty as the backing store for Value4.  This enables animation, styling, binding, etc...
        public static DependencyProperty Value4Property =
            DependencyProperty.Register("Value4", typeof(int), typeof(SliderWithArrows), new PropertyMetadata(40, new PropertyChangedCallback(OnValuePropertyChanged)));

        #endregion

        #region External Events (Routed Events)

        #region On Value Changed

        /// <summary>
        /// On Value Changed Routed Event
        /// </summary>
        public static readonly RoutedEvent OnValueChangedEvent = EventManager.RegisterRoutedEvent(
            "OnValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderWithArrows));

        /// <summary>
        /// Event that is fired when a value has changed
        /// </summary>
        public event RoutedEventHandler OnValueChanged
        {
            // The event is registered as Direct, so only handlers attached to this control receive
            // it, and it does not bubble to ancestors. Its Source is the changed property's name,
            // for example Value3.
            add { AddHandler(OnValueChangedEvent, value); }
            remove { RemoveHandler(OnValueChangedEvent, value); }
        }

        #endregion

        #region On Mouse Enter

        /// <summary>
        /// On Mouse Enter Routed Event
        /// </summary>
        public static readonly RoutedEvent OnMouseEnterEvent = EventManager.RegisterRoutedEvent(
            "OnMouseEnter", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderWithArrows));

        /// <summary>
        /// Event that is fired when a slider thumb has the mouse over it
        /// </summary>
        public event RoutedEventHandler OnMouseEnter
        {
            // Raised when the mouse enters a slider's thumb, the only part of it that takes the mouse.
            // Its Source is the slider's x:Name, such as slider2, not the Value property name used by
            // OnValueChanged.
            add { AddHandler(OnMouseEnterEvent, value); }
            remove { RemoveHandler(OnMouseEnterEvent, value); }
        }

        #endregion

        #region On Mouse Leave

        /// <summary>
        /// On Mouse Leave Routed Event
        /// </summary>
        public static readonly RoutedEvent OnMouseLeaveEvent = EventManager.RegisterRoutedEvent(
            "OnMouseLeave", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderWithArrows));

        /// <summary>
        /// Event that is fired when a slider thumb has the mouse no longer over it
        /// </summary>
        public event RoutedEventHandler OnMouseLeave
        {
            // Raised only after the control is loaded, and only after the Z-indices have been
            // renumbered; its Source is the slider's x:Name.
            add { AddHandler(OnMouseLeaveEvent, value); }
            remove { RemoveHandler(OnMouseLeaveEvent, value); }
        }

        #endregion

        #region Visibility Changed

        /// <summary>
        /// Visibility Arrow Changed Routed Event
        /// </summary>
        public static readonly RoutedEvent VisibilityArrowChangedEvent = EventManager.RegisterRoutedEvent(
            "VisibilityArrowChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SliderWithArrows));

        /// <summary>
        /// Event that is fired if the visibility of an arrow changes
        /// </summary>
        public event RoutedEventHandler VisibilityArrowChanged
        {
            // Raised for every IsVisible flip in either direction. Unlike the other three events,
            // its Source is the Slider object itself, not a string.
            add { AddHandler(VisibilityArrowChangedEvent, value); }
            remove { RemoveHandler(VisibilityArrowChangedEvent, value); }
        }

        #endregion

        #endregion

        #region "Constructor"
        public SliderWithArrows()
        {
            // Creates the sliders and applies their bindings but computes no positions.
            // SliderWithArrowsControl_Loaded does that once layout has given the sliders a height.
            InitializeComponent();
        }
        #endregion

        #region "Event Handlers"
        /// <summary>
        /// Event Handler - Called when one of Value1 through Value4 has changed; raises the
        /// OnValueChanged event and updates the position of the matching arrow.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because this callback is registered only in the metadata of this
            // type's Value properties.
            SliderWithArrows uc = (SliderWithArrows)d;
            // The event is raised before the position is recomputed, so a handler that reads
            // PositionArrowN still sees the previous offset.
            uc.RaiseEvent(new RoutedEventArgs(SliderWithArrows.OnValueChangedEvent, e.Property.Name));

            // Dispatches on the registered name, so these strings must match the names passed to
            // DependencyProperty.Register, or the position is silently left unchanged.
            switch (e.Property.Name)
            {
                case "Value1":
                    uc.UpdateArrowPosition(1);
                    break;
                case "Value2":
                    uc.UpdateArrowPosition(2);
                    break;
                case "Value3":
                    uc.UpdateArrowPosition(3);
                    break;
                case "Value4":
                    uc.UpdateArrowPosition(4);
                    break;
            }
        }

        /// <summary>
        /// Event Handler - Called if a value constraint is changed, e.g. ValueMax or ValueMin
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnValueConstraintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderWithArrows uc = (SliderWithArrows)d;
            // Changing either end changes every pointer's scale, so all four are recomputed. A
            // collapsed slider has an ActualHeight of 0 and gets an offset from that height, which
            // is redone when it becomes visible again.
            for (int i = 1; i <= 4; i++)
            {
                uc.UpdateArrowPosition(i);
            };
        }
        /// <summary>
        /// This routine updates the position of the arrow pointer for the given slider (positions itself proportionate to the value range)
        /// </summary>
        /// <param name="ArrowNum"></param>
        private void UpdateArrowPosition(int ArrowNum)
        {
            // The track rectangle's top and bottom margins, 5 and 5 in the markup, are taken off
            // the usable height, so the scale spans only the drawn track.
            double margins = TrackBackground.Margin.Top + TrackBackground.Margin.Bottom;

            // An ArrowNum outside 1 to 4 matches no case and leaves every position unchanged.
            switch (ArrowNum)
            {
                case 1:
                    // The offset grows as the value falls: usable height divided by the range
                    // gives units per step, times how far the value sits below ValueMax, plus the
                    // top margin. With ActualHeight 210, margins 10, range 0 to 100 and Value1 10:
                    // 200 / 100 * 90 + 5 = 185. So ValueMax maps to 5 and ValueMin to 205. The
                    // range is read from ValueMin and ValueMax, as the sliders' bound Minimum and
                    // Maximum follow them only after OnValueConstraintChanged. Before layout, an
                    // ActualHeight of 0 makes this negative.
                    PositionArrow1 = ((slider1.ActualHeight - margins) / (ValueMax - ValueMin) * (ValueMax - Value1)) + TrackBackground.Margin.Top;
                    break;
                case 2:
                    PositionArrow2 = ((slider2.ActualHeight - margins) / (ValueMax - ValueMin) * (ValueMax - Value2)) + TrackBackground.Margin.Top;
                    break;
                case 3:
                    PositionArrow3 = ((slider3.ActualHeight - margins) / (ValueMax - ValueMin) * (ValueMax - Value3)) + TrackBackground.Margin.Top;
                    break;
                case 4:
                    PositionArrow4 = ((slider4.ActualHeight - margins) / (ValueMax - ValueMin) * (ValueMax - Value4)) + TrackBackground.Margin.Top;
                    break;
            }


        }
        /// <summary>
        /// If the visibility of a slider changes, this routed event is raised, signalling the visibility change to the caller.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slider_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // The cast relies on the markup attaching this handler only to the four sliders. The
            // test below checks the slider's own Visibility, not IsVisible, so a slider hidden
            // only through an ancestor is still repositioned when that ancestor hides.
            Slider s = (Slider)sender;

            // Update arrow position if the visibility is Visible
            if (s.Visibility == Visibility.Visible)
            {
                // Matches the x:Name values from the markup. A renamed slider matches no case, and
                // then only the event below fires.
                switch (s.Name)
                {
                    case "slider1":
                        // UpdateLayout forces an immediate measure and arrange, so ActualHeight
                        // reflects the newly shown slider. A collapsed slider reports 0, so
                        // computing first would place the pointer from a stale height.
                        slider1.UpdateLayout();
                        UpdateArrowPosition(1);
                        break;
                    case "slider2":
                        slider2.UpdateLayout();
                        UpdateArrowPosition(2);
                        break;
                    case "slider3":
                        slider3.UpdateLayout();
                        UpdateArrowPosition(3);
                        break;
                    case "slider4":
                        slider4.UpdateLayout();
                        UpdateArrowPosition(4);
                        break;
                }
            }
            // Raised after any repositioning, so a handler sees the updated PositionArrow value.
            RaiseEvent(new RoutedEventArgs(SliderWithArrows.VisibilityArrowChangedEvent, s));
        }

        /// <summary>
        /// Event Handler that is fired once the control has loaded, to ensure correct position of the arrow pointers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderWithArrowsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes after the sliders are laid out, so ActualHeight is real and the initial
            // values get their first true offsets; until now every PositionArrow was 0.0.
            for (int i = 1; i <= 4; i++)
            {
                UpdateArrowPosition(i);
            }
        }

        /// <summary>
        /// Event Handler that raises the event if the mouse is over the slider thumb
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Arrow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Slider ArrowUnderMouse = sender as Slider;
            // Z-index 5 is above the 1 to 4 held by the others. The hovered slider is therefore
            // drawn on top and receives the mouse wherever the stacked sliders overlap.
            Panel.SetZIndex(ArrowUnderMouse, 5);

            RaiseEvent(new RoutedEventArgs(SliderWithArrows.OnMouseEnterEvent, ArrowUnderMouse.Name));

        }

        /// <summary>
        /// Event Handler that raises the event if the mouse is no longer over the slider thumb
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Arrow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Before the control is loaded, nothing is reordered and no leave event is raised.
            if (this.IsLoaded)
            {
                Slider ArrowUnderMouse = sender as Slider;
                // Setting 5 again makes the slider just left sort last below, so it ends with the
                // highest rank, 4.
                Panel.SetZIndex(ArrowUnderMouse, 5);

                // Keys are the current Z-indices, so all four must be distinct: Dictionary.Add
                // throws ArgumentException on a duplicate key.
                var dict = new Dictionary<int, Slider>();
                dict.Add(Panel.GetZIndex(slider1), slider1);
                dict.Add(Panel.GetZIndex(slider2), slider2);
                dict.Add(Panel.GetZIndex(slider3), slider3);
                dict.Add(Panel.GetZIndex(slider4), slider4);

                int order = 1;

                // Renumbers by ascending Z-index to 1 through 4, keeping relative order and
                // bringing the top value back to 4. For example, starting at 1, 2, 3, 4, hovering
                // slider2 gives 1, 5, 3, 4. Leaving it assigns slider1 1, slider3 2, slider4 3 and
                // slider2 4, so the pointer hovered last stays on top.
                foreach (KeyValuePair<int, Slider> item in dict.OrderBy(i => i.Key))
                {
                    Panel.SetZIndex(item.Value, order);
                    order++;
                }


                // Raised after the reorder, so a handler already sees the final Z-indices.
                RaiseEvent(new RoutedEventArgs(SliderWithArrows.OnMouseLeaveEvent, ArrowUnderMouse.Name));
            }

        }
        #endregion
    }
}
