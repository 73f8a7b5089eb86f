/*
 * One target that the detector reported: when, which way it travelled, its speed in the unit the
 * detector named, how far away it was and how strong its echo was (dB).
 */
using System;

namespace Livewire318.CustomTypes
{
    public class Target
    {
        public Target()
        {
            SpeedUnit = new SpeedUnits(SpeedUnits.Options.kph);
        }

        public DateTime Timestamp { get; set; }

        public Direction Direction { get; set; }

        public int Speed { get; set; }

        public SpeedUnits SpeedUnit { get; set; }

        public int RangeInMetres { get; set; }

        public double Power { get; set; }
    }
}
