/*
 * Binds a check control to one function mode: it is checked when the stored state equals the mode
 * named in the converter parameter, and checking it stores that mode.
 */
using System;
using System.Windows.Data;
using Livewire318.CustomTypes;

namespace Livewire318.Converters
{
    /// <summary>
    /// Converts between a function state and booleans
    /// </summary>
    class FunctionToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FunctionState.FunctionModes state = (FunctionState.FunctionModes)Enum.Parse(typeof(FunctionState.FunctionModes), parameter.ToString());
            FunctionState function = (FunctionState)value;
            // Returns a boxed bool, e.g. parameter "X" with a state whose Value is X gives true.
            return state == function.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FunctionState.FunctionModes function = (FunctionState.FunctionModes)Enum.Parse(typeof(FunctionState.FunctionModes), parameter.ToString());
            // Only checking writes a new state; unchecking leaves the source alone, so several
            // controls bound to different modes act as one exclusive group.
            if ((bool)value)
            {
                return new FunctionState(function);
            }
            else
            {
                return Binding.DoNothing;
            }
        }
    }
}
