/*
 * Converts speeds between kilometres and miles per hour.
 */
namespace Livewire318.Utilities
{
    /// <summary>
    /// Converts speeds between kph and mph by dividing or multiplying by kilometres per mile; for
    /// example, 100 kph gives about 62.14 mph.
    /// </summary>
    public static class SpeedConverter
    {
        /// <summary>
        /// The international mile is exactly this many kilometres, so converting one way and back
        /// returns the input, apart from floating-point rounding.
        /// </summary>
        private const double KilometresPerMile = 1.609344;

        public static double ConvertToMph(double Kph)
        {
            return Kph / KilometresPerMile;
        }

        public static double ConvertToKph(double Mph)
        {
            return Mph * KilometresPerMile;
        }
    }
}
