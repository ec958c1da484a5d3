using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TrustedDevice.Agent.Common.Events;
using Torritix.TrustedDevice.Agent.Common.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events
{
    /// <summary>
    /// Event to hold a sha256 hash value
    /// </summary>
    public class SHA256HashEvent : IHashData
    {
        /// <summary>
        /// Overloaded constructor with a hash value
        /// </summary>
        /// <param name="hash">Array of bytes containing this hash's value</param>
        public SHA256HashEvent(byte[] hash)
        {
            // The array is kept by reference, so later changes to the caller's array show through
            // Hash.
            Hash = hash;
        }

        /// <summary>
        /// Hash value of this file
        /// </summary>
        public IReadOnlyList<byte>? Hash { get; }

        /// <summary>
        /// Hash type of this file
        /// </summary>
        public HashEnum HashType => HashEnum.HashTypeSha256;

        /// <summary>
        /// Serialize the input.
        /// This hash type has no other information
        /// to serialize other than the hash you pass
        /// in, so we will just write the hash out as is.
        /// </summary>
        /// <param name="hashEvent">A Sha256HashEvent</param>
        /// <exception cref="ArgumentNullException">hashEvent is null</exception>
        public static byte[] Serialize(SHA256HashEvent hashEvent)
        {
            if (hashEvent is null)
            {
                throw new ArgumentNullException(nameof(hashEvent));
            }

            // The serialized form is the raw hash bytes with no type or length prefix.
            return hashEvent.Hash!.ToArray();
        }

        /// <summary>
        /// Takes an array of bytes and converts it
        /// back into a Sha256HashEvent
        /// </summary>
        /// <param name="data">The bytes representing the hash</param>
        /// <returns>The created object</returns>
        public static SHA256HashEvent Deserialize(byte[] data)
        {
            // The bytes are taken as they are, with no length check against the 32-byte SHA-256
            // size.
            return new SHA256HashEvent(data);
        }
    }
}
