/*
 * How the detector's front LED works: always off, always on, or lit while it detects.
 */
using System;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class LEDState
    {
        public enum LEDStates { Off, On, Detect }

        public LEDState(LEDStates Value)
        {
            this.Value = Value;
        }

        public LEDStates Value { get; private set; }
    }
}
