// Stand-in for the agent's secure event log library: queue interfaces, enum encoding and hashing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Torritix.TrustedDevice.Common.Events;

namespace Torritix.TrustedDevice.Sel.Interfaces
{
    /// <summary>A queue that records can be posted to.</summary>
    public interface IEventQueue
    {
        void Post(SecureEventRecord record);
    }

    /// <summary>A queue whose records can be read back.</summary>
    public interface IConsumerEventQueue
    {
        /// <summary>All records, in posting order.</summary>
        IEnumerable<SecureEventRecord> Fetch();
    }
}

namespace Torritix.TrustedDevice.Sel.Common.Utils
{
    /// <summary>Encodes an enum value as the little-endian bytes of its underlying integral type.</summary>
    public static class UnderlyingEnumBitConverter
    {
        public static byte[] ToBytes<T>(T value) where T : struct, Enum
        {
            Type underlying = Enum.GetUnderlyingType(typeof(T));
            ulong bits = underlying == typeof(ulong) ? Convert.ToUInt64(value) : unchecked((ulong)Convert.ToInt64(value));
            return BitConverter.GetBytes(bits).Take(Marshal.SizeOf(underlying)).ToArray();
        }

        public static T FromBytesWithSize<T>(byte[] data, out int size) where T : struct, Enum
        {
            size = Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T)));
            var bits = new byte[sizeof(ulong)];
            Array.Copy(data, bits, size);
            return (T)Enum.ToObject(typeof(T), BitConverter.ToUInt64(bits, 0));
        }
    }
}

namespace Torritix.TrustedDevice.SelCrypt.Cryptography
{
    public class TorritixSha256
    {
        /// <summary>SHA-256 of the stream from its current position to its end.</summary>
        public byte[] Hash(Stream stream)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(stream);
            }
        }
    }
}
