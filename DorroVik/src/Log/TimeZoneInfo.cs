namespace DorroVik.Log {
    using System;
    using ProtoBuf;

    /// <summary>
    /// Represents the time zone configured in the device
    /// </summary>
    [Serializable]
    [ProtoContract(SkipConstructor = true)]
    public struct TimeZoneInfo {

        /// <summary>
        /// Gets the time offset from UTC.
        /// </summary>
        [ProtoMember(1)]
        public TimeSpan TimeOffset;

        /// <summary>
        /// Gets a value indicating whether this time zone can accomodate daylight time
        /// </summary>
        [ProtoMember(2)]
        public bool IsDaylightTime;
    }
}
