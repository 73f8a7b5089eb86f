/*
 * Handles the setup page's control events. Changing or hovering over a zone slider on the radar
 * feed fades in the matching distance label. One shared two-second timer fades the labels out
 * after the last change or after the pointer leaves. The direction selector copies Output1's
 * direction into the view model's filter and runs its command. The dual speed-threshold slider
 * keeps its lower value below its upper one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Livewire318.CustomTypes;
using Livewire318.ViewModels;
using CymeNo;
using TelvaDor;
using TalviVex;

namespace Livewire318.Views
{
    public partial class PageSetupLite : Page
    {
        /// <summary>
        /// Restarted on every slider change or mouse leave, so the fade-out starts two seconds
        /// after the last such event.
        /// </summary>
        DispatcherTimer timerDistanceFadeOut;

        public PageSetupLite()
        {
            InitializeComponent();
            this.timerDistanceFadeOut = new DispatcherTimer();
            this.timerDistanceFadeOut.Interval = new TimeSpan(0, 0, 2);            
            this.timerDistanceFadeOut.Tick += new EventHandler(timerDistanceFadeOut_Tick);
        }

        

        /// <summary>
        /// OriginalSource carries the slider value's name as a string, such as "ValueZone1End".
        /// Stopping before starting resets the countdown.
        /// </summary>
        private void radarFeedControl_OnValueChanged(Object sender, RoutedEventArgs e)
        {
            var NameOfSliderValue = (string)e.OriginalSource;
            DistanceFadeIn(NameOfSliderValue);
            timerDistanceFadeOut.Stop();
            timerDistanceFadeOut.Start();                        
        }

        /// <summary>
        /// Fades the named label to full opacity over 100 ms and first hides the other label at
        /// once, so only one shows. A label already at opacity 1 is left alone, and unknown names
        /// do nothing.
        /// </summary>
        private void DistanceFadeIn(string SliderValueName)
        {
            Duration Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100));
            DoubleAnimation DoubleAnimationFadeIn = new DoubleAnimation(1, Duration);
            switch (SliderValueName)
            {
                case "ValueZone1End":
                    if (sliderValue1End.Opacity < 1)
                    {
                        HideEveryDistanceExcept("ValueZone1End");
                        sliderValue1End.BeginAnimation(UIElement.OpacityProperty, DoubleAnimationFadeIn);
                    }
                    break;
                case "ValueZone1Start":
                    if (sliderValue1Start.Opacity < 1)
                    {
                        HideEveryDistanceExcept("ValueZone1Start");
                        sliderValue1Start.BeginAnimation(UIElement.OpacityProperty, DoubleAnimationFadeIn);
                    }
                    break;
            }
        }
        
        private void timerDistanceFadeOut_Tick(object sender, EventArgs e)
        {
            // Stopping here makes each restart fire only once. Labels already at zero are skipped.
            this.timerDistanceFadeOut.Stop();
            Duration Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));
            DoubleAnimation DoubleAnimationFadeOut = new DoubleAnimation(0, Duration);
            if (this.sliderValue1End.Opacity > 0)
            {
                this.sliderValue1End.BeginAnimation(UIElement.OpacityProperty, DoubleAnimationFadeOut);
            }
            if (this.sliderValue1Start.Opacity > 0)
            {
                this.sliderValue1Start.BeginAnimation(UIElement.OpacityProperty, DoubleAnimationFadeOut);
            }
        }

        private void HideEveryDistanceExcept(string ExemptSlider)
        {
            // The running animation is cleared with null before Opacity is set, because an active
            // animation's value would override the local value.
            if ("ValueZone1End" != ExemptSlider)
            {
                this.sliderValue1End.BeginAnimation(UIElement.OpacityProperty, null);
                this.sliderValue1End.Opacity = 0;
            }
            if ("ValueZone1Start" != ExemptSlider)
            {
                this.sliderValue1Start.BeginAnimation(UIElement.OpacityProperty, null);
                this.sliderValue1Start.Opacity = 0;
            }
        }

        private void directionSelectorOutput1_SelectionChanged(object sender, RoutedEventArgs e)
        {            
            // Skips selection events raised before the page has loaded. After that, DataContext
            // must be a WindowMainVM for the cast to succeed.
            if (this.IsLoaded)
            {
                Livewire318.ViewModels.WindowMainVM vm = (Livewire318.ViewModels.WindowMainVM)this.DataContext;            
                vm.InterfaceSettings.DirectionFilter = new Direction(vm.InterfaceSettings.Output1.Direction.Value);
                vm.DirectionFilterCommand.Execute(null);
            }
        }

        /// <summary>
        /// Hovering fades the label in but does not restart the timer. Only leaving the slider
        /// starts the two-second countdown.
        /// </summary>
        private void radarFeedControl_OnMouseEnterSlider(Object sender, RoutedEventArgs e)
        {
            var NameOfSliderValue = (string)e.OriginalSource;
            DistanceFadeIn(NameOfSliderValue);
        }

        private void radarFeedControl_OnMouseLeaveSlider(Object sender, RoutedEventArgs e)
        {           
            timerDistanceFadeOut.Stop();
            timerDistanceFadeOut.Start();            
        }

        private void sliderConfigSpeedThresh_OnValueChanged(object sender, RoutedEventArgs e)
        {
            SliderStandardDual Slider = (TalviVex.SliderStandardDual)sender;
            string NameOfSliderValue = e.OriginalSource.ToString();

            // Keeps Value1 strictly below Value2 by moving whichever value just changed. With
            // Value2 at 40, dragging Value1 to 40 sets it to 39. With Value1 at 30, dragging
            // Value2 to 20 sets it to 31.
            switch(NameOfSliderValue)
            {
                case "Value1":
                    {
                        if (Slider.Value1 >= Slider.Value2)
                        {
                            Slider.Value1 = Slider.Value2 - 1;
                        }
                        break;
                    }
                case "Value2":
                    {
                        if (Slider.Value2 <= Slider.Value1)
                        {
                            Slider.Value2 = Slider.Value1 + 1;
                        }
                        break;
                    }
            }             
        }
    }
}
