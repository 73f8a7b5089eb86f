/*
 * Turns a bin's strength percentage into its rectangle's fill brush for the control's XAML
 * bindings. Null gives the AliceBlue empty colour, 0 to 100 gives a red-yellow-green ramp, and any
 * other value throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace SylaLix.Converters
{
    public class PercentageToSolidColorBrushConverter : IValueConverter
    {
        private int MinStrength = 0;
        private int MaxStrength = 100;

        public object Convert(object value,Type targetType, object parameter, CultureInfo culture)
        {
            if(value != null)
            {
                var Strength = (int)value;
                if (Strength >= MinStrength && Strength <= MaxStrength)
                {
                    var MinValue = 0;
                    var MaxValue = 255;

                    var r = MinValue;
                    var g = MinValue;

                    if (Strength < 50)
                    {
                        g = MaxValue;
                        // Below 50 the second channel climbs 5.1 per point. For example, 20 gives
                        // 102, so the brush is (255, 102, 0), an orange.
                        r = System.Convert.ToInt32(5.1f * Strength);
                    }
                    else if (Strength == 50)
                    {
                        r = g = MaxValue;
                    }
                    else if (Strength > 50)
                    {
                        r = MaxValue;
                        g = System.Convert.ToInt32(MaxValue - 5.1f * (Strength - 50));
                    }


                    // g fills the red channel and r the green one, so 0 is red, 50 yellow and 100
                    // green. For example, 60 gives g = 255 - 51 = 204 and the brush (204, 255, 0).
                    return new SolidColorBrush(Color.FromRgb(System.Convert.ToByte(g), System.Convert.ToByte(r), 0));
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Strength");
                }
            }
            else
            {
                return new SolidColorBrush(Colors.AliceBlue);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
