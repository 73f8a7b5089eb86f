/*
 * Turns a bool into a Visibility. TriggerValue picks which bool hides the element, and IsHidden
 * picks Hidden over Collapsed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace TelvaDor.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        private bool triggerValue;
        private bool isHidden;
        public bool TriggerValue
        {
            get { return triggerValue; }
            set { triggerValue = value; }
        }
        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        private object GetVisibility(object value)
        {
            // Non-bool input, including null, returns UnsetValue, so the binding falls back to its
            // FallbackValue or the property's default.
            if (!(value is bool))
                return DependencyProperty.UnsetValue;

            var boolValue = (bool)value;

            // When the value equals TriggerValue the element is hidden, as Hidden if IsHidden is
            // set and Collapsed otherwise; any other value gives Visible. Example: with
            // TriggerValue false and IsHidden false, an input of false gives Collapsed and true
            // gives Visible.
            if ((boolValue && this.TriggerValue && this.IsHidden) || (!boolValue && !this.TriggerValue && this.IsHidden))
                return Visibility.Hidden;
            else if ((boolValue && this.TriggerValue && !this.IsHidden) || (!boolValue && !this.TriggerValue && !this.IsHidden))
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetVisibility(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
