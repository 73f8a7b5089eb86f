/*
 * The unit that speeds are shown and set in. The detector always measures in kph; in mph the
 * program converts thresholds both ways (SpeedConverter).
 */
using System;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class SpeedUnits
    {
        public enum Options { mph, kph }

        public SpeedUnits(Options Unit)
        {
            Value = Unit;
        }

        public Options Value { get; set; }

        /// <summary>
        /// The unit as written after a speed, e.g. 45kph.
        /// </summary>
        public string Text { get { return Value.ToString(); } }
    }
}
