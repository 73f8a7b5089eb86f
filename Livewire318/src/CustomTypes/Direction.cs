/*
 * A direction of travel, of a target or of the targets an output or the detector's filter takes:
 * advancing (towards the detector), receding, both or none.
 */
using System;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class Direction
    {
        public enum Directions { Advancing, Receding, Bidirectional, NoDirection }

        public Direction(Directions Value)
        {
            this.Value = Value;
        }

        public Directions Value { get; private set; }
    }
}
