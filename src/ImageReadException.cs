/*
 * Wraps any failure while reading an image in one exception type with a fixed message, keeping the
 * original exception as the inner exception for details.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    [Serializable]
    public class ImageReadException : Exception
    {
        public ImageReadException(Exception innerException) : base("Failed to read image, see inner exception", innerException) { }

        protected ImageReadException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }
    }
}
