/*
 * Exception for a failed GPRMC load, with the usual message, inner-exception and serialization
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace BrivoVio.Library.Gps
{
    [Serializable]
    public class GprmcLoadFailedException : Exception
    {
        public GprmcLoadFailedException() { }
        public GprmcLoadFailedException(string message) : base(message) { }
        public GprmcLoadFailedException(string message, Exception inner) : base(message, inner) { }
        protected GprmcLoadFailedException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
