/*
 * Shows an element only while the application is in the mode named in the converter parameter, and
 * maps visibility back to that mode.
 */
using System;
using System.Windows.Data;
using Livewire318.CustomTypes;
using System.Windows;

namespace Livewire318.Converters
{
    /// <summary>
    /// Converter to convert between Livewire modes and Visibilities
    /// </summary>
    public class ModeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts an ApplicationState's mode to a visibility
        /// </summary>
        /// <param name="value">ApplicationState's mode</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">One of the Livewire modes, e.g. RadarMain</param>
        /// <param name="culture"></param>
        /// <returns>Visible if parameter mode matches value, Hidden otherwise</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ApplicationState.LivewireModes converterMode = (ApplicationState.LivewireModes)Enum.Parse(typeof(ApplicationState.LivewireModes), parameter.ToString());
            ApplicationState.LivewireModes applicationMode = (ApplicationState.LivewireModes)value;

            if (converterMode == applicationMode)
            {
                return Visibility.Visible;
            }
            else
            {
                // Hidden keeps the element's layout space, unlike Collapsed.
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Turns a visible element back into the mode named in the parameter; any other visibility
        /// leaves the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ApplicationState.LivewireModes converterMode = (ApplicationState.LivewireModes)Enum.Parse(typeof(ApplicationState.LivewireModes), parameter.ToString());
            // Only Hidden is tested, so Collapsed counts as visible here and returns the mode.
            if ((Visibility)value == Visibility.Hidden)
            {
                return Binding.DoNothing;
            }
            else
            {
                // Returns the bare LivewireModes value, the same type that Convert takes as input.
                return converterMode;
            }
        }
    }
}
