/*
 * The radar channel the detector transmits on, so that two detectors side by side need not
 * interfere.
 */
using System;

namespace Livewire318.CustomTypes
{
    [Serializable]
    public class RadarChannel
    {
        public enum RadarChannels { Channel1, Channel2 }

        public RadarChannel(RadarChannels Value)
        {
            this.Value = Value;
        }

        public RadarChannels Value { get; private set; }
    }
}
