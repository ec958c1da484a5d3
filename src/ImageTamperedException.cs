/*
 * Reports that an image did not match its signed hash file; the public constructor puts both
 * paths, in quotes, into the exception message.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    [Serializable]
    public class ImageTamperedException : Exception
    {
        public ImageTamperedException(string imagePath, string hashPath) : base($"Image \"{imagePath}\" did not match signed hash file \"{hashPath}\"") { }

        protected ImageTamperedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }
    }
}
