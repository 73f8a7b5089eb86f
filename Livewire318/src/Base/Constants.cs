using System;

namespace Livewire318.Base
{
    /// <summary>
    /// Constants class.
    /// </summary>
    public static class Constants
    {
        #region Constants
        /// <summary>
        /// The range full speed threshold minimum kph.
        /// </summary>
        public const Int32 FullSpeedThresholdMinimumKph = 4;

        /// <summary>
        /// The range full speed threshold maximum kph.
        /// </summary>
        public const Int32 FullSpeedThresholdMaximumKph = 200;

        /// <summary>
        /// The range full speed threshold minimum mph.
        /// </summary>
        public const Int32 FullSpeedThresholdMinimumMph = 3;

        /// <summary>
        /// The range full speed threshold maximum mph.
        /// </summary>
        public const Int32 FullSpeedThresholdMaximumMph = 124;

        /// <summary>
        /// The full range minimum metres.
        /// </summary>
        public const Int32 FullRangeMinimumMetres = 6;

        /// <summary>
        /// The full range maximum metres.
        /// </summary>
        public const Int32 FullRangeMaximumMetres = 150;

        /// <summary>
        /// The full default opto1 zone start.
        /// </summary>
        public const Int32 FullDefaultOpto1ZoneStart = 140;

        /// <summary>
        /// The full default opto1 zone end.
        /// </summary>
        public const Int32 FullDefaultOpto1ZoneEnd = 100;

        /// <summary>
        /// The full default opto2 zone start.
        /// </summary>
        public const Int32 FullDefaultOpto2ZoneStart = 60;

        /// <summary>
        /// The full default opto2 zone end.
        /// </summary>
        public const Int32 FullDefaultOpto2ZoneEnd = 20;

        /// <summary>
        /// The full metres per bin.
        /// </summary>
        public const Double FullMetresPerBin = 6;

        /// <summary>
        /// The range threshold minimum kph.
        /// </summary>
        public const Int32 LiteSpeedThresholdMinimumKph = 4;

        /// <summary>
        /// The range threshold maximum kph.
        /// </summary>
        public const Int32 LiteSpeedThresholdMaximumKph = 200;

        /// <summary>
        /// The range threshold minimum mph.
        /// </summary>
        public const Int32 LiteSpeedThresholdMinimumMph = 3;

        /// <summary>
        /// The range threshold maximum mph.
        /// </summary>
        public const Int32 LiteSpeedThresholdMaximumMph = 124;

        /// <summary>
        /// The lite range minimum metres.
        /// </summary>
        public const Int32 LiteRangeMinimumMetres = 6;

        /// <summary>
        /// The lite range maximum metres.
        /// </summary>
        public const Int32 LiteRangeMaximumMetres = 70;

        /// <summary>
        /// The default opto1 zone start.
        /// </summary>
        public const Int32 LiteDefaultOpto1ZoneStart = 50;

        /// <summary>
        /// The default opto1 zone end.
        /// </summary>
        public const Int32 LiteDefaultOpto1ZoneEnd = 30;

        /// <summary>
        /// The lite metres per bin.
        /// </summary>
        public const Double LiteMetresPerBin = 2.8;

        /// <summary>
        /// Number of Thresholds to be used (maximum number).
        /// </summary>
        public const Int32 NumOfSensThresholds = 10;

        /// <summary>
        /// The minimum sensitivity threshold value allowed as UInt8 (0..255).
        /// </summary>
        public const Int32 MinSensValue = 1;

        /// <summary>
        /// First firmware issue that supports dual sensitivity slider support
        /// </summary>
        public const Int32 FirstFirmwareIssueFeatDualSensSlider = 2;
        #endregion

        #region Timings
        /// <summary>
        /// The powerup connection wait time sec.
        /// </summary>
        public const Int32 PowerupConnectionWaitTimeSec = 10;

        /// <summary>
        /// Max time in milliseconds elapsed since last alive signal received: [20sec]
        /// </summary>
        public const Int32 AliveHeartBeatTimeoutMilliSec = 20000;
        #endregion
    } // class Constants
} // namespace Livewire318.Base
