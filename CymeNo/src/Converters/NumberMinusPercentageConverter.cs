/*
 * Scales a double down by Percentage percent in Convert and scales it back up in ConvertBack.
 * Because the class is internal, it serves only bindings within this assembly. Any input that is
 * not a boxed double, such as an int or null, yields DependencyProperty.UnsetValue in both
 * directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CymeNo.Converters
{
    /// <summary>
    /// Converts a double to a reduced percentage of itself
    /// eg 10 to 90% of itself
    /// </summary>
    class NumberMinusPercentageConverter : IValueConverter
    {
        /// <summary>
        /// Backing field for Percentage; at its default of 0, both conversions return the input
        /// unchanged.
        /// </summary>
        double _percentage;

        /// <summary>
        /// Percent taken off. With 10, Convert turns 200 into 200 / 100 * 90 = 180, and ConvertBack
        /// turns 180 into 180 / 90 * 100 = 200. At 100, Convert yields 0 for finite input and
        /// ConvertBack divides by zero; above 100, Convert gives negative results.
        /// </summary>
        public double Percentage
        {
            get { return _percentage; }
            set { _percentage = value; }
        }

        /// <summary>
        /// Convert the number to the percentage deduction
        /// </summary>
        /// <param name="value">The value being converted</param>
        /// <param name="targetType">The type being requested</param>
        /// <param name="parameter">unused</param>
        /// <param name="culture">unused</param>
        /// <returns>The converted value</returns>
        public Object Convert(Object value, Type targetType, Object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // If the value isn't a double, return an unset value
            if (!(value is Double))
                return DependencyProperty.UnsetValue;

            // Convert the value to a double
            Double doubleValue = (Double)value;
            
            // Return the percentage of this value
            return doubleValue / 100.0 * (100.0 - Percentage);
        }

        /// <summary>
        /// Convert the reduced percentage back to the normal amount
        /// </summary>
        /// <param name="value">The value being converted</param>
        /// <param name="targetType">The type being requested</param>
        /// <param name="parameter">unused</param>
        /// <param name="culture">unused</param>
        /// <returns>The normal amount of the reduced percentage</returns>
        public Object ConvertBack(Object value, Type targetType, Object 
            parameter, System.Globalization.CultureInfo culture)
        {
            // If the value isn't a double, return an unset value
            if (!(value is Double))
                return DependencyProperty.UnsetValue;

            // Convert the value to a double
            Double doubleValue = (Double)value;
            
            // Return the original value before the deduction
            return doubleValue / (100.0 - Percentage) * 100.0;
        }
    }
}
