/*
 * Exception reporting that no images are available, through one fixed message.
 */
namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ImageNotAvailableException
        : Exception
    {
        public ImageNotAvailableException()
            : base("No images available")
        {
        }

        /// <summary>
        /// Lets runtime serialization rebuild the exception from its stored fields, as the
        /// Serializable attribute expects.
        /// </summary>
        protected ImageNotAvailableException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
