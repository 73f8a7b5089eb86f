/*
 * What an output does: nothing, vehicle detection, congestion, a heartbeat pulse, or fault
 * signalling.
 */
using System;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class FunctionState
    {
        public enum FunctionModes { Disabled, Vehicle, Congestion, Heartbeat, Fault }

        public FunctionState(FunctionModes Value)
        {
            this.Value = Value;
        }

        public FunctionModes Value { get; private set; }
    }
}
