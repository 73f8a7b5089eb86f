/*
 * Converts between the stored Direction value and the direction enums of the horizontal and
 * vertical selector controls, in both binding directions. The target type decides which selector
 * enum is produced, and the value's type which one is read, so one converter instance can serve
 * both controls.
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
                    case Direction.Directions.Advancing: return WelnonexDirectionSelector.Directions.Approaching;
                    case Direction.Directions.Receding: return WelnonexDirectionSelector.Directions.Receding;
                    case Direction.Directions.Bidirectional: return WelnonexDirectionSelector.Directions.BiDirection;
                    // NoDirection and any value not listed map to the selector's NoDirection.
                    default: return WelnonexDirectionSelector.Directions.NoDirection;
                }
            }
            else
            {
                switch (direction.Value)
                {
                    case Direction.Directions.Advancing: return WelnonexDirectionSelectorVert.Directions.Approaching;
                    case Direction.Directions.Receding: return WelnonexDirectionSelectorVert.Directions.Receding;
                    case Direction.Directions.Bidirectional: return WelnonexDirectionSelectorVert.Directions.BiDirection;
                    default: return WelnonexDirectionSelectorVert.Directions.NoDirection;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target type here is Direction, so the incoming value's own type tells which
            // selector sent it.
            if (value is WelnonexDirectionSelector.Directions)
            {
                switch ((WelnonexDirectionSelector.Directions)value)
                {
                    case WelnonexDirectionSelector.Directions.Approaching: return new Direction(Direction.Directions.Advancing);
                    case WelnonexDirectionSelector.Directions.Receding: return new Direction(Direction.Directions.Receding);
                    case WelnonexDirectionSelector.Directions.BiDirection: return new Direction(Direction.Directions.Bidirectional);
                    // NoDirection and any unlisted value become NoDirection, so a round trip always
                    // yields a new Direction instance and never null.
                    default: return new Direction(Direction.Directions.NoDirection);
                }
            }
            else
            {
                // Every value that is not the horizontal selector's enum ends up here, so the
                // value must be a vertical selector enum.
                switch ((WelnonexDirectionSelectorVert.Directions)value)
                {
                    case WelnonexDirectionSelectorVert.Directions.Approaching: return new Direction(Direction.Directions.Advancing);
                    case WelnonexDirectionSelectorVert.Directions.Receding: return new Direction(Direction.Directions.Receding);
                    case WelnonexDirectionSelectorVert.Directions.BiDirection: return new Direction(Direction.Directions.Bidirectional);
                    default: return new Direction(Direction.Directions.NoDirection);
                }
            }
        }
    }
}
