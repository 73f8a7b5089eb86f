/*
 * Maps a bool source value to a Visibility. When the input equals TriggerValue, the target is made
 * Hidden or Collapsed, chosen by IsHidden; in every other case it is Visible. Convert hands the
 * value straight to GetVisibility. Any input that is not a bool, including null, yields
 * DependencyProperty.UnsetValue, so the binding falls back to its fallback or default value. Only
 * the source-to-target direction is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CymeNo.Converters
{
    /// <summary>
    /// Convert a bool value to a visibility value
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Backing field for TriggerValue. Left at false, a false input hides the target and a true
        /// input shows it.
        /// </summary>
        bool triggerValue;

        /// <summary>
        /// The value the boolean should have to have the selected visibility
        /// </summary>
        /// <remarks>Default: false</remarks>
        public bool TriggerValue
        {
            get { return triggerValue; }
            set { triggerValue = value; }
        }

        /// <summary>
        /// Backing field for IsHidden. It only decides how a matching input hides the target, never
        /// whether it does.
        /// </summary>
        bool isHidden;

        /// <summary>
        /// If the visibility should be hidden (stil takes up space) (true)
        ///  or collapsed (false)
        /// </summary>
        /// <remarks>Default: false</remarks>
        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        /// <summary>
        /// Gets the core selected visibility
        /// </summary>
        /// <param name="value">The object being converted</param>
        /// <returns>The applicable visibility value</returns>
        private Object GetVisibility(Object value)
        {
            // If the value isn't a bool, return an unset value
            if (!(value is bool))
                return DependencyProperty.UnsetValue;

            // Convert the value to a non-nullable boolean
            Boolean boolValue = (Boolean)value;

            // If the value of the input is equal to the trigger and we want 
            // to hide, return a hidden visibility object
            if ((boolValue == true && TriggerValue == true && IsHidden == true) || 
                (boolValue == false && TriggerValue == false && IsHidden == true))
            {
                // Both conditions together mean boolValue equals TriggerValue with IsHidden set.
                // For example, TriggerValue true, IsHidden true and input true gives Hidden, which
                // keeps the element's layout space.
                return Visibility.Hidden;
            }

            // If the value of the input is equal to the trigger and we don't 
            // want to hide, return a collapsed visibility object
            else if ((boolValue == true && TriggerValue == true && IsHidden == false) ||
                (boolValue == false && TriggerValue == false && IsHidden == false))
            {
                // Same match as above but with IsHidden false, so the element also gives up its
                // layout space.
                return Visibility.Collapsed;
            }

            // Otherwise, return a visible visibility object
            else
            {
                // Reached whenever the input differs from TriggerValue, for example input false
                // with TriggerValue true.
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Convert the bool to a visibility object
        /// </summary>
        /// <param name="value">The value being converted</param>
        /// <param name="targetType">The type being requested</param>
        /// <param name="parameter">unused</param>
        /// <param name="culture">unused</param>
        /// <returns>The converted value</returns>
        public Object Convert(Object value, Type targetType, Object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // Pass the value to the core to return the correct value
            return GetVisibility(value);
        }

        /// <summary>
        /// Convert the object back to the non-visibility object
        /// </summary>
        /// <param name="value">My custom value</param>
        /// <param name="targetType">The type being requested</param>
        /// <param name="parameter">unused</param>
        /// <param name="culture">unused</param>
        /// <returns>The boolean conversion</returns>
        /// <remarks>this cannot be done properly as there is no way to tell 
        /// if the boolean should be changed from true to false or false to 
        /// true on visible</remarks>
        public Object ConvertBack(Object value, Type targetType, Object 
            parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, so this converter suits only OneWay or OneTime bindings; a binding
            // that writes back through it reaches this line.
            throw new System.NotSupportedException();
        }
    }
}
