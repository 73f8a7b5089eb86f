/*
 * Drives the rules behind the two-zone setup page's controls. Radar feed events name which zone
 * boundary moved, and DistanceFadeIn shows that boundary's distance marker while hiding the
 * others. One shared DispatcherTimer fades every marker out after two idle seconds, and each value
 * change or slider mouse-leave restarts it. Paired sliders (heartbeat duration and interval, speed
 * thresholds, sensitivity) are kept in order by handlers that move one value by one. Tab
 * visibility changes keep each zone's tab control on a visible tab, and tapping a value label
 * opens a number pad bounded by that slider's range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;


namespace Livewire318.Views
{
    /// <summary>
    /// Interaction logic for PageSetupFull.xaml
    /// </summary>
    public partial class PageSetupFull : Page

    {
        /// <summary>
        /// Shared idle timer for the distance markers: radarFeedControl_OnValueChanged and
        /// radarFeedControl_OnMouseLeaveSlider restart it, and timerDistanceFadeOut_Tick stops it
        /// and fades the markers out.
        /// </summary>
        DispatcherTimer timerDistanceFadeOut;
        

        public PageSetupFull()
        {
            InitializeComponent();

            // A DispatcherTimer raises Tick on the UI thread, so the tick handler can animate the
            // marker panels directly.
            timerDistanceFadeOut = new DispatcherTimer();
            // Two seconds without a boundary change or a slider mouse-leave before the markers
            // fade.
            timerDistanceFadeOut.Interval = new TimeSpan(0, 0, 2);
            timerDistanceFadeOut.Tick += timerDistanceFadeOut_Tick;
        }

        // Functions

        private void WelnonexButtonWithRadioConfig_OnClicked(object sender, RoutedEventArgs e)
        {
            ((CymeNo.WelnonexButtonWithRadio)sender).IsToggled = true;
        }

        /// <summary>
        /// Both zone-1 tab handlers funnel into the same refresh, whichever tab's visibility
        /// flipped.
        /// </summary>
        private void TabVisibilityChanged_Config1(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshTabControl_Config1();
        }

        private void TabVisibilityChanged_Config2(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshTabControl_Config2();
        }

        /// <summary>
        /// If the selected zone-1 tab is no longer visible, selects the first tab whose own
        /// Visibility is Visible; if none is, the selection stays as it is.
        /// </summary>
        private void RefreshTabControl_Config1()
        {
            if (!(tabControlConfig1.SelectedItem as TabItem).IsVisible)
            {
                for (int i = 0; i < tabControlConfig1.Items.Count; i++)
                {
                    // Candidates are tested by their Visibility setting rather than IsVisible, so
                    // a tab counts as available even while an ancestor is hidden.
                    if ((tabControlConfig1.Items.GetItemAt(i) as TabItem).Visibility == Visibility.Visible)
                    {
                        tabControlConfig1.SelectedItem = (TabItem)tabControlConfig1.Items.GetItemAt(i);
                        // Stops at the first match, so the earliest visible tab in XAML order
                        // wins.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as RefreshTabControl_Config1, applied to the zone-2 tab control.
        /// </summary>
        private void RefreshTabControl_Config2()
        {
            if (!(tabControlConfig2.SelectedItem as TabItem).IsVisible)
            {
                for (int i = 0; i < tabControlConfig2.Items.Count; i++)
                {
                    if ((tabControlConfig2.Items.GetItemAt(i) as TabItem).Visibility == Visibility.Visible)
                    {
                        tabControlConfig2.SelectedItem = (TabItem)tabControlConfig2.Items.GetItemAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps each output's heartbeat duration strictly below its interval. The slider that just
        /// moved stays put, and the other is pushed one unit away. Example: with interval 5,
        /// dragging duration to 5 sets interval to 6.
        /// </summary>
        private void sliderHeartbeat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;

            // Value changes raised before the page has loaded, such as initial slider values, pass
            // through without adjustment.
            if (IsLoaded)
            {
                // The sender is matched by Name against each heartbeat slider to find which one
                // moved.
                if (slider.Name == sliderOutput1HBDuration.Name) // Duration 1
                {
                    // Setting the interval fires this handler again for the interval slider, but
                    // then interval exceeds duration, so nothing further changes.
                    if (sliderOutput1HBDuration.Value >= sliderOutput1HBInterval.Value)
                        sliderOutput1HBInterval.Value = sliderOutput1HBDuration.Value + 1.0;
                }
                else if (slider.Name == sliderOutput1HBInterval.Name) // Interval 1
                {
                    // Example: with duration 4, dragging interval down to 4 sets duration to 3.
                    if (sliderOutput1HBInterval.Value <= sliderOutput1HBDuration.Value)
                        sliderOutput1HBDuration.Value = sliderOutput1HBInterval.Value - 1.0;
                }
                else if (slider.Name == sliderOutput2HBDuration.Name) // Duration 2
                {
                    if (sliderOutput2HBDuration.Value >= sliderOutput2HBInterval.Value)
                        sliderOutput2HBInterval.Value = sliderOutput2HBDuration.Value + 1.0;
                }
                else if (slider.Name == sliderOutput2HBInterval.Name) // Interval 2
                {
                    if (sliderOutput2HBInterval.Value <= sliderOutput2HBDuration.Value)
                        sliderOutput2HBDuration.Value = sliderOutput2HBInterval.Value - 1.0;
                }
            }
        }

        /// <summary>
        /// The radar control passes the name of the moved boundary value as a string in
        /// OriginalSource rather than an element.
        /// </summary>
        private void radarFeedControl_OnValueChanged(object sender, RoutedEventArgs e)
        {
            string SliderValueName = (string)e.OriginalSource;

            // Shows the moved boundary's marker, then restarts the countdown so markers fade two
            // seconds after the last change.
            DistanceFadeIn(SliderValueName);
            timerDistanceFadeOut.Stop();
            timerDistanceFadeOut.Start();
        }

        /// <summary>
        /// Fades one marker to full opacity over 100 ms, selected by its value name. Unknown names
        /// do nothing.
        /// </summary>
        private void DistanceFadeIn(string SliderValueName)
        {
            var timeSpan = new TimeSpan(0, 0, 0, 0, 100);
            var ani = new DoubleAnimation(1, new Duration(timeSpan));

            switch (SliderValueName)
            {
                case "ValueZone1End":
                    // Only when not already fully shown, so repeated change events do not restart
                    // the animation or re-hide the others.
                    if (sliderValue1End.Opacity < 1)
                    {
                        // Clears the other markers first, so only one distance marker is ever
                        // fading in or shown.
                        HideEveryDistanceExcept("ValueZone1End");
                        sliderValue1End.BeginAnimation(OpacityProperty, ani);
                    }
                    break;

                case "ValueZone1Start":
                    if (sliderValue1Start.Opacity < 1)
                    {
                        HideEveryDistanceExcept("ValueZone1Start");
                        sliderValue1Start.BeginAnimation(OpacityProperty, ani);
                    }
                    break;

                case "ValueZone2End":
                    if (sliderValue2End.Opacity < 1)
                    {
                        HideEveryDistanceExcept("ValueZone2End");
                        sliderValue2End.BeginAnimation(OpacityProperty, ani);
                    }
                    break;

                case "ValueZone2Start":
                    if (sliderValue2Start.Opacity < 1)
                    {
                        HideEveryDistanceExcept("ValueZone2Start");
                        sliderValue2Start.BeginAnimation(OpacityProperty, ani);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs once per idle period because it stops the timer, then fades every still-visible
        /// marker to zero over 500 ms.
        /// </summary>
        private void timerDistanceFadeOut_Tick(object sender, EventArgs e) // Fade out all the distacne markers if no movement in last twosec
        {
            timerDistanceFadeOut.Stop();

            var timeSpan = new TimeSpan(0, 0, 0, 0, 500);
            var ani = new DoubleAnimation(0, new Duration(timeSpan));

            // An animation keeps holding its end value after it finishes, so Opacity reads the
            // animated value and markers already at zero are skipped.
            if (sliderValue1End.Opacity > 0) { sliderValue1End.BeginAnimation(OpacityProperty, ani); }
            if (sliderValue1Start.Opacity > 0) { sliderValue1Start.BeginAnimation(OpacityProperty, ani); }
            if (sliderValue2End.Opacity > 0) { sliderValue2End.BeginAnimation(OpacityProperty, ani); }
            if (sliderValue2Start.Opacity > 0) { sliderValue2Start.BeginAnimation(OpacityProperty, ani); }
            
        }

        /// <summary>
        /// Instantly hides every marker except the named one.
        /// </summary>
        private void HideEveryDistanceExcept(string ExemptSlider)
        {
            if (ExemptSlider != "ValueZone1End")
            {
                // Removing the animation first is required: a running or held animation overrides
                // a local value, so setting Opacity alone would have no visible effect.
                sliderValue1End.BeginAnimation(OpacityProperty, null);
                sliderValue1End.Opacity = 0.0;
            }
            if (ExemptSlider != "ValueZone1Start")
            {
                sliderValue1Start.BeginAnimation(OpacityProperty, null);
                sliderValue1Start.Opacity = 0.0;
            }
            if (ExemptSlider != "ValueZone2End")
            {
                sliderValue2End.BeginAnimation(OpacityProperty, null);
                sliderValue2End.Opacity = 0.0;
            }
            if (ExemptSlider != "ValueZone2Start")
            {
                sliderValue2Start.BeginAnimation(OpacityProperty, null);
                sliderValue2Start.Opacity = 0.0;
            }
        }

        //SELECTOR IN INPUT SELECTION
        private void directionSelectorInputFilter_SelectionChanged(object sender, RoutedEventArgs e)
        {//Updates the direction slider when updating to another mode
            // The input filter selector appears in XAML before the config selectors, so this check
            // skips events that arrive before those selectors exist.
            if ((directionSelectorConfig1 != null) && (directionSelectorConfig2 != null))
            {
                // Maps the input filter's vertical direction onto both zones' direction selectors,
                // setting the direction and also which directions they offer.
                switch (directionSelectorInputFilter.Direction)
                {
                    case CymeNo.WelnonexDirectionSelectorVert.Directions.Receding:
                        directionSelectorConfig1.Direction = CymeNo.WelnonexDirectionSelector.Directions.Receding;
                        directionSelectorConfig1.DirectionAvailability = CymeNo.WelnonexDirectionSelector.DirectionAvailabilities.Away;
                        directionSelectorConfig2.Direction = CymeNo.WelnonexDirectionSelector.Directions.Receding;
                        directionSelectorConfig2.DirectionAvailability = CymeNo.WelnonexDirectionSelector.DirectionAvailabilities.Away;
                        break;
                    case CymeNo.WelnonexDirectionSelectorVert.Directions.Approaching:
                        directionSelectorConfig1.Direction = CymeNo.WelnonexDirectionSelector.Directions.Approaching;
                        directionSelectorConfig1.DirectionAvailability = CymeNo.WelnonexDirectionSelector.DirectionAvailabilities.Towards;
                        directionSelectorConfig2.Direction = CymeNo.WelnonexDirectionSelector.Directions.Approaching;
                        directionSelectorConfig2.DirectionAvailability = CymeNo.WelnonexDirectionSelector.DirectionAvailabilities.Towards;
                        break;
                    // Any other input filter direction sets Both, with all three directions available.
                    default:
                        directionSelectorConfig1.Direction = CymeNo.WelnonexDirectionSelector.Directions.BiDirection;
                        directionSelectorConfig1.DirectionAvailability = CymeNo.WelnonexDirectionSelector.DirectionAvailabilities.TowardsAway;
                        directionSelectorConfig2.Direction = CymeNo.WelnonexDirectionSelector.Directions.BiDirection;
                        directionSelectorConfig2.DirectionAvailability = CymeNo.WelnonexDirectionSelector.DirectionAvailabilities.TowardsAway;
                        break;
                }

            }

            // As on the Lite page, only a change on the shown page uploads the filter; settings
            // bound in before the page has loaded, such as at connect, are not sent back.
            if (this.IsLoaded)
            {
                Livewire318.ViewModels.WindowMainVM vm = (Livewire318.ViewModels.WindowMainVM)this.DataContext;
                vm.DirectionFilterCommand.Execute(null);
            }
        }

        //SLIDER MOUSEENTER AND LEAVE-----------------------------
        private void radarFeedControl_OnMouseEnterSlider(object sender, RoutedEventArgs e)
        {
            // Hovering a boundary slider shows its marker without starting the timer, so it stays
            // shown until the mouse leaves.
            string SliderValueName = (string)e.OriginalSource;
            DistanceFadeIn(SliderValueName);
        }

        private void radarFeedControl_OnMouseLeaveSlider(object sender, RoutedEventArgs e)
        {
            timerDistanceFadeOut.Stop();
            // Mouse-leave restarts the countdown, so markers fade two seconds after the pointer
            // leaves the slider.
            timerDistanceFadeOut.Start(); // Resets a timer that will fade out all distance markers
        }

        /// <summary>
        /// Keeps speed threshold Value1 below Value2 by moving only the value that was not dragged.
        /// Example: with Value2 at 50, dragging Value1 to 50 sets it to 49.
        /// </summary>
        private void sliderConfigSpeedThresh_OnValueChanged(object sender, RoutedEventArgs e)
        { // Makes sure that value1 is smaller than value2
        var control = (TalviVex.SliderStandardDualDbl)sender;
            string SliderValueName = e.OriginalSource as string;

            // OriginalSource carries the name of the thumb that moved. Any other name leaves both
            // values unchanged.
            switch (SliderValueName)
            {
                case "Value1":
                    if (control.Value1 >= control.Value2)
                        control.Value1 = control.Value2 - 1.0;
                    break;
                case "Value2":
                    if (control.Value2 <= control.Value1)
                        control.Value2 = control.Value1 + 1.0;
                    break;
            }
        }

        /// <summary>
        /// Keeps sensitivity Value1 below Value2 by stepping the moved value one back. Example:
        /// Value1 3, Value2 dragged to 3 becomes 4.
        /// </summary>
        private void sliderSensitivity_OnValueChanged(object sender, RoutedEventArgs e)
        { // Makes sure that value1 is smaller than value2
        var control = (TalviVex.SliderSensDual)sender;
            string SliderValueName = e.OriginalSource as string;

            switch (SliderValueName)
            {
                case "Value1":
                    if (control.Value1 >= control.Value2)
                        control.Value1--;
                    break;
                case "Value2":
                    // Value2 is only pushed up while slider 1 is enabled; otherwise Value2 may
                    // equal or fall below Value1.
                    if ((control.IsEnabledSlider1 == true) && (control.Value2 <= control.Value1))
                            control.Value2++;
                    break;
            }
        }
        
        /// <summary>
        /// Tapping a value label opens a NumPad seeded with its slider's Minimum, Maximum and
        /// current Value, each cast to int.
        /// </summary>
        private void TBlk_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            var control = sender as TextBlock;
            NumPad NumPad = null;

            switch (control.Name)
            {
                case "TBoxZone1HoldTime":
                    NumPad = new NumPad((int)sliderZone1HoldTime.Minimum, (int)sliderZone1HoldTime.Maximum, (int)sliderZone1HoldTime.Value);
                    // The slider is updated only when ShowDialog returns true; the text is parsed
                    // as an int and assigned to the slider.
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderZone1HoldTime.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBlkOutput1HBInterval":
                    NumPad = new NumPad((int)sliderOutput1HBInterval.Minimum, (int)sliderOutput1HBInterval.Maximum, (int)sliderOutput1HBInterval.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        // Assigning the slider raises ValueChanged, so the heartbeat ordering rule
                        // still applies to typed values.
                        sliderOutput1HBInterval.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBlkOutput1HBDuration":
                    NumPad = new NumPad((int)sliderOutput1HBDuration.Minimum, (int)sliderOutput1HBDuration.Maximum, (int)sliderOutput1HBDuration.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderOutput1HBDuration.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBlkFaultTimeOutput1":
                    NumPad = new NumPad((int)sliderFaultTimeOutput1.Minimum, (int)sliderFaultTimeOutput1.Maximum, (int)sliderFaultTimeOutput1.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderFaultTimeOutput1.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBoxZone2HoldTime":
                    NumPad = new NumPad((int)sliderZone2HoldTime.Minimum, (int)sliderZone2HoldTime.Maximum, (int)sliderZone2HoldTime.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderZone2HoldTime.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBlkOutput2HBInterval":
                    NumPad = new NumPad((int)sliderOutput2HBInterval.Minimum, (int)sliderOutput2HBInterval.Maximum, (int)sliderOutput2HBInterval.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderOutput2HBInterval.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBlkOutput2HBDuration":
                    NumPad = new NumPad((int)sliderOutput2HBDuration.Minimum, (int)sliderOutput2HBDuration.Maximum, (int)sliderOutput2HBDuration.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderOutput2HBDuration.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;
                case "TBlkFaultTimeOutput2":
                    NumPad = new NumPad((int)sliderFaultTimeOutput2.Minimum, (int)sliderFaultTimeOutput2.Maximum, (int)sliderFaultTimeOutput2.Value);
                    if ((bool)NumPad.ShowDialog())
                    {
                        sliderFaultTimeOutput2.Value = int.Parse(NumPad.CurrentValue);
                    }
                    break;                
            }
            // Labels not listed above leave NumPad null, so no dialog is created or closed.
            if (NumPad != null) NumPad.Close();
        }
    
    }
}
