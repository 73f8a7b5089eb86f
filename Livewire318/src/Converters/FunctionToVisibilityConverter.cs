/*
 * Shows an element when the stored function state matches one of the modes listed in the converter
 * parameter, and collapses it otherwise.
 */
using System;
using System.Windows.Data;
using Livewire318.CustomTypes;
using System.Windows;

namespace Livewire318.Converters
{
    /// <summary>
    /// Converts a FunctionState to a visibility
    /// </summary>
    class FunctionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is a comma-separated list of mode names, e.g. "A,B" makes the element
            // visible for mode A or mode B.
            string[] names = parameter.ToString().Split(',');
            FunctionState functionState = (FunctionState)value;
            Visibility result = Visibility.Collapsed;
            foreach (string name in names)
            {
                // A name that is not a FunctionModes member throws from Enum.Parse.
                if ((FunctionState.FunctionModes)Enum.Parse(typeof(FunctionState.FunctionModes), name) == functionState.Value)
                {
                    result = Visibility.Visible;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack reads the whole parameter as a single mode name, not as a list.
            FunctionState.FunctionModes functionState = (FunctionState.FunctionModes)Enum.Parse(typeof(FunctionState.FunctionModes), parameter.ToString());
            if ((Visibility)value == Visibility.Visible)
            {
                return new FunctionState(functionState);
            }
            else
            {
                // A hidden element leaves the bound state unchanged.
                return Binding.DoNothing;
            }
        }
    }
}
