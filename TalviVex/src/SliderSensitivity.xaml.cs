/*
 * Shows one value on two stacked sliders and keeps them on the same value while either is dragged.
 * A bar slider positions a colored fill, and a thumb slider carries a triangular arrow. Changes to
 * Value, ValueMinimum, ValueMaximum or ValueTickFrequency all go through RefreshControl, which
 * holds the value at or above ValueThresholdLower and moves the fill's edge. Layout is fitted to
 * the arrow's width on load and on every resize, and the control clips itself wide enough for the
 * arrow to overhang. Highlight plays a red flash once and resets itself when the flash finishes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace TalviVex
{
    public partial class SliderSensitivity : UserControl
    {
        //--------------------------------------------------
        #region Dependency Properties

        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int),
            typeof(SliderSensitivity), new PropertyMetadata(5, OnValuePropertyChanged));
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        
        public static DependencyProperty ValueMinimumProperty = DependencyProperty.Register("ValueMinimum", typeof(int),
            typeof(SliderSensitivity), new PropertyMetadata(0, OnMinimumValuePropertyChanged));
        public int ValueMinimum
        {
            get { return (int)GetValue(ValueMinimumProperty); }
            set { SetValue(ValueMinimumProperty, value); }
        }

        public static DependencyProperty ValueTickFrequencyProperty = DependencyProperty.Register("ValueTickFrequency", typeof(int),
            typeof(SliderSensitivity), new PropertyMetadata(1, OnValueTickFrequencyPropertyChanged));
        public int ValueTickFrequency
        {
            get { return (int)GetValue(ValueTickFrequencyProperty); }
            set { SetValue(ValueTickFrequencyProperty, value); }
        }

        public static DependencyProperty ValueMaximumProperty = DependencyProperty.Register("ValueMaximum", typeof(int),
            typeof(SliderSensitivity), new PropertyMetadata(10, OnMaximumValuePropertyChanged));
        public int ValueMaximum
        {
            get { return (int)GetValue(ValueMaximumProperty); }
            set { SetValue(ValueMaximumProperty, value); }
        }

        /// <summary>
        /// Has no change callback, so raising it does not move a value already below it until the
        /// next refresh or drag.
        /// </summary>
        public static DependencyProperty ValueThresholdLowerProperty = DependencyProperty.Register("ValueThresholdLower", typeof(int),
            typeof(SliderSensitivity), new PropertyMetadata(0));
        public int ValueThresholdLower
        {
            get { return (int)GetValue(ValueThresholdLowerProperty); }
            set { SetValue(ValueThresholdLowerProperty, value); }
        }

        public static DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight", typeof(Boolean),
            typeof(SliderSensitivity), new PropertyMetadata(false, OnHighlightPropertyChanged));
        public bool Highlight
        {
            get { return (bool)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        /// <summary>
        /// Only a change to true on a loaded control starts the flash; the reset to false on
        /// completion passes through here without effect.
        /// </summary>
        private static void OnHighlightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensitivity control = (SliderSensitivity)d;    
            if (control.IsLoaded && control.Highlight)
            {
                control.StoryboardRedHighlightBar.Begin();
            }
        }
        #endregion

        //--------------------------------------------------
        #region Constructor

        Thumb thumbArrow;
        Storyboard StoryboardRedHighlightBar;
        /// <summary>
        /// Caches the flash storyboard once. Its Completed handler clears Highlight, so setting it
        /// to true again counts as a change and replays the flash.
        /// </summary>
        public SliderSensitivity()
        {
            this.InitializeComponent();

            StoryboardRedHighlightBar = (Storyboard)this.FindResource("StoryboardRedHighlightBar");
            StoryboardRedHighlightBar.Completed += (object d, EventArgs e) => { this.Highlight = false; };

        }
        #endregion

        //--------------------------------------------------
        #region Events

        private void SliderSensitivity_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignored until the control is loaded; sliderThumb_Loaded does the first sizing and
            // fill.
            if (this.IsLoaded)
            {
                this.UpdateIndicator(this.Value);
                ResizeThumbArrow();

                // The arrow is a named part in the thumb slider's template. It is looked up once
                // and cached, and stays null if the template has no part with that name.
                if (this.thumbArrow == null)
                {
                    this.thumbArrow = this.sliderThumb.Template.FindName("Thumb", this.sliderThumb) as Thumb;
                }

                if (this.thumbArrow != null)
                {
                    System.Windows.Media.RectangleGeometry newClip = new System.Windows.Media.RectangleGeometry();
                    // The clip is widened by the arrow's width so the arrow can extend past the
                    // right edge instead of being cut off; the height stays that of the control.
                    newClip.Rect = new Rect(0, 0, this.ActualWidth + this.thumbArrow.ActualWidth, this.ActualHeight);
                    this.Clip = newClip;
                }
            }
        }


        /// <summary>
        /// Depends on the arrow's ActualWidth, so it does nothing until the arrow part has been
        /// found.
        /// </summary>
        private void ResizeThumbArrow()
        {
            // sliderThumb has a addtional thumb that is displayed as a pointing triangle
            if (this.thumbArrow == null)
            {
                this.thumbArrow = this.sliderThumb.Template.FindName("Thumb", this.sliderThumb) as Thumb;
            }

            if (this.thumbArrow != null)
            {
                // keep some distance on both sides
                LayoutRoot.Margin = new Thickness(this.thumbArrow.ActualWidth / 2, 0, this.thumbArrow.ActualWidth / 2, 0);
                this.UpdateLayout(); // so that LayoutRoot.ActualWidth yields the current value

                // Adjust width to enable some overlapping with outer parts of thumb arrow
                sliderThumb.Width = bar.ActualWidth + this.thumbArrow.ActualWidth;

                // move slide left so that sliderThumb is above gridSlider starting from the left hand side
                double leftmargin = this.thumbArrow.ActualWidth * 0.93 / 2 * -1 + 10;
                sliderThumb.Margin = new Thickness(leftmargin, 0, 0, 0);
            }
        }
        

        /// <summary>
        /// Each property callback passes the current Value to RefreshControl, so a change to the
        /// range limits redraws the fill against the new limits.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensitivity control = (SliderSensitivity)d;
            control.RefreshControl(control.Value);
        }

        private static void OnMinimumValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensitivity control = (SliderSensitivity)d;
            control.RefreshControl(control.Value);
        }

        private static void OnMaximumValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensitivity control = (SliderSensitivity)d;
            control.RefreshControl(control.Value);
        }

        private static void OnValueTickFrequencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderSensitivity control = (SliderSensitivity)d;
            control.RefreshControl(control.Value);
        }

        #endregion

        //--------------------------------------------------
        #region Working with visuals

        private void UpdateIndicator(int CurrentValue)
        {
            int CorrectWidthForLimes = 2;// 1px in cikolo, and 1px in this control
            // Maps the value linearly onto the bar width. With a bar 300 wide, minimum 0, maximum
            // 10 and value 5, the result is 300 / 10 * 5 = 150, plus the correction of 2, so
            // RightFade starts 152 from the left.
            double relativeOffsetFromLeft = this.sliderBar.ActualWidth / (this.ValueMaximum - this.ValueMinimum) * (CurrentValue - this.ValueMinimum);
            relativeOffsetFromLeft += CorrectWidthForLimes;

            // sets where the color ends, it's the offset from left
            Thickness newMargin = this.RightFade.Margin;
            newMargin.Left = relativeOffsetFromLeft;
            this.RightFade.Margin = newMargin;
        }


        /// <summary>
        /// Looks up the arrow again at load, replacing any cached part, then performs the first
        /// sizing and fill before any resize arrives.
        /// </summary>
        private void sliderThumb_Loaded(object sender, RoutedEventArgs e)
        {
            this.thumbArrow = this.sliderThumb.Template.FindName("Thumb", this.sliderThumb) as Thumb;
            ResizeThumbArrow();
            UpdateIndicator(this.Value);
        }


        /// <summary>
        /// When a drag on the bar ends, the fill is refreshed with the value truncated to int and
        /// the thumb slider copies the value. The bar's binding is then pushed to its source
        /// immediately.
        /// </summary>
        private void ThumbBar_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RefreshControl((int)sliderBar.Value);
            sliderThumb.Value = sliderBar.Value;
            BindingOperations.GetBindingExpression(this.sliderBar, Slider.ValueProperty).UpdateSource();

        }
        /// <summary>
        /// Same as the bar case, but the thumb slider leads: the bar copies its value, and only the
        /// thumb slider's binding is pushed.
        /// </summary>
        private void ThumbThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RefreshControl((int)sliderThumb.Value);
            sliderBar.Value = sliderThumb.Value;
            BindingOperations.GetBindingExpression(this.sliderThumb, Slider.ValueProperty).UpdateSource();
        }
        /// <summary>
        /// During a drag the two sliders are only kept in step and the fill follows; no binding is
        /// pushed here, since that happens on DragCompleted.
        /// </summary>
        private void ThumbBar_DragDelta(object sender, DragDeltaEventArgs e)
        {
            this.RefreshControl((int)sliderBar.Value);
            this.sliderThumb.Value = sliderBar.Value;
        }
        private void ThumbThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            this.RefreshControl((int)sliderThumb.Value);
            this.sliderBar.Value = sliderThumb.Value;
        }

        /// <summary>
        /// Does nothing until loaded. A value below ValueThresholdLower snaps both sliders to the
        /// threshold without redrawing the fill; for example, with threshold 3, a drag to 2 puts
        /// both at 3. Otherwise only the fill edge moves.
        /// </summary>
        private void RefreshControl(int CurrentValue)
        {
            if (this.IsLoaded)
            {
                if (CurrentValue < this.ValueThresholdLower)
                {
                    this.sliderBar.Value = this.sliderThumb.Value = this.ValueThresholdLower;
                }
                else
                {
                    UpdateIndicator(CurrentValue);
                }
            }
        }

        #endregion
    }
}
