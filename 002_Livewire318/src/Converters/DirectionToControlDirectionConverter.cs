/*
 * Converts between the stored Direction value and the direction enums of the horizontal and
 * vertical selector controls, in both binding directions. The target type decides which selector
 * enum is produced or read, so one converter instance can serve both controls.
 */
using System;
using System.Windows.Data;
using CymeNo;
using Livewire318.CustomTypes;


namespace Livewire318.Converters
{
    class DirectionToControlDirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a Direction; a null or any other type throws here instead of
            // falling to the default case.
            Direction direction = (Direction)value;
            // The target type is the selector's nested Directions enum, so its DeclaringType names
            // the control; any other target type falls through to the vertical selector's enum.
            if (targetType.DeclaringType == typeof(WelnonexDirectionSelector))
            {
                switch (direction.Value)
                {
                    case Direction.Directions.Advancing: return WelnonexDirectionSelector.Directions.Forward;
                    case Direction.Directions.Receding: return WelnonexDirectionSelector.Directions.Backward;
                    case Direction.Directions.Bidirectional: return WelnonexDirectionSelector.Directions.Both;
                    // NoDirection and any value not listed map to None.
                    default: return WelnonexDirectionSelector.Directions.None;
                }
            }
            else
            {
                switch (direction.Value)
                {
                    case Direction.Directions.Advancing: return WelnonexDirectionSelectorVert.Directions.Forward;
                    case Direction.Directions.Receding: return WelnonexDirectionSelectorVert.Directions.Backward;
                    case Direction.Directions.Bidirectional: return WelnonexDirectionSelectorVert.Directions.Both;
                    default: return WelnonexDirectionSelectorVert.Directions.None;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Chooses which selector enum to read the incoming value as, with the same test as
            // Convert.
            if (targetType.DeclaringType == typeof(WelnonexDirectionSelector))
            {
                switch ((WelnonexDirectionSelector.Directions)value)
                {
                    case WelnonexDirectionSelector.Directions.Forward: return new Direction(Direction.Directions.Advancing);
                    case WelnonexDirectionSelector.Directions.Backward: return new Direction(Direction.Directions.Receding);
                    case WelnonexDirectionSelector.Directions.Both: return new Direction(Direction.Directions.Bidirectional);
                    // None and any unlisted value become NoDirection, so a round trip always
                    // yields a new Direction instance and never null.
                    default: return new Direction(Direction.Directions.NoDirection);
                }
            }
            else
            {
                // Every target that is not the horizontal selector's enum ends up here, so the
                // value must be a vertical selector enum.
                switch ((WelnonexDirectionSelectorVert.Directions)value)
                {
                    case WelnonexDirectionSelectorVert.Directions.Forward: return new Direction(Direction.Directions.Advancing);
                    case WelnonexDirectionSelectorVert.Directions.Backward: return new Direction(Direction.Directions.Receding);
                    case WelnonexDirectionSelectorVert.Directions.Both: return new Direction(Direction.Directions.Bidirectional);
                    default: return new Direction(Direction.Directions.NoDirection);
                }
            }
        }
    }
}
