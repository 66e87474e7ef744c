/*
 * Holds what an NMEA read returns: the raw comma-split rows, the detected GPS rate, the
 * invalid-row count and the exceptions for rows that were skipped rather than stopping the read.
 */
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Gps.VideoLink2
{
    [System.Serializable]
    public class ReadNmeaFailedException : Exception
    {
        public ReadNmeaFailedException() { }
        public ReadNmeaFailedException(string message) : base(message) { }
        public ReadNmeaFailedException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Lets the runtime rebuild the exception during serialization-based deserialization.
        /// </summary>
        protected ReadNmeaFailedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Properties are set only by the constructor; NmeaLoadBridge logs each ReadFailedExceptions
    /// entry and passes CauseData to the converter.
    /// </summary>
    public class ReadNmeaResult
    {
        public ReadNmeaResult(IReadOnlyList<string[]> causeData, int gpsRate, int invalidDataCount, IReadOnlyList<ReadNmeaFailedException> readFailedExceptions)
        {
            this.CauseData = causeData;
            this.GpsRate = gpsRate;
            this.InvalidDataCount = invalidDataCount;
            this.ReadFailedExceptions = readFailedExceptions;
        }

        public IReadOnlyList<string[]> CauseData { get; private set; }

        public int GpsRate { get; private set; }

        public int InvalidDataCount { get; private set; }

        public IReadOnlyList<ReadNmeaFailedException> ReadFailedExceptions { get; private set; }
    }
}
