using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torritix.TrustedDevice.Agent.Common.Events;
using Torritix.TrustedDevice.Common.Events;
using Torritix.TrustedDevice.Sel.Common.Utils;
using Torritix.TrustedDevice.Sel.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events
{
    /// <summary>
    /// Enum containing all of the secure image store component ids
    /// </summary>
    [ComponentId("{2F745901-11C2-4932-8C38-CAAFA59CF62A}")]
    [ComponentId("{EDEE94C0-C033-430E-8FB9-B59C49D80B7D}")]
    public enum SecureImageStoreComponentId : ushort
    {
        /// <summary>
        /// ImageCapture component
        /// </summary>
        ImageCapture = 1
    }

    /// <summary>
    /// Enum containing all of the secure image store message ids
    /// </summary>
    [MessageId("{2F745901-11C2-4932-8C38-CAAFA59CF62A}", 1)]
    [MessageId("{EDEE94C0-C033-430E-8FB9-B59C49D80B7D}", 1)]
    public enum SecureImageStoreMessageId : ushort
    {
        /// <summary>
        /// New image captured
        /// </summary>
        NewImage = 0,

        /// <summary>
        /// Legacy migration complete
        /// </summary>
        LegacyMigrationComplete = 1
    }

    /// <summary>
    /// Event sent when we capture a new image from the BIOS 
    /// </summary>
    [EventRecord("{2F745901-11C2-4932-8C38-CAAFA59CF62A}", 1, 0)]
    [EventRecord("{EDEE94C0-C033-430E-8FB9-B59C49D80B7D}", 1, 0)]
    public class SecureImageStoreNewImageEvent : SecureEventRecord
    {
        /// <summary>
        /// Image format of the captured image
        /// </summary>
        public StoredImageFormat ImageFormat { get; private set; }

        /// <summary>
        /// Path of the localized image on disk
        /// </summary>
        public string? FilePath { get; set; }

        /// <summary>
        /// Type of the hash that secures the image
        /// </summary>
        public HashEnum HashType { get; set; }

        /// <summary>
        /// Hash that validates the integrity of the image
        /// </summary>
        public IReadOnlyList<byte>? Hash { get; set; }

        /// <summary>
        /// Empty constructor so the SecureEventRecordFactory can create a new instance
        /// </summary>
        public SecureImageStoreNewImageEvent()
        {
        }

        /// <summary>
        /// Constructor for the serializer
        /// </summary>
        /// <param name="filePath">path of the localized image on disk</param>
        /// <param name="hashType">type of the hash that secures the image</param>
        /// <param name="hash">hash that validates the integrity of the image</param>
        /// <param name="imageFormat">image format BIOS or FW</param>
        public SecureImageStoreNewImageEvent(string? filePath, HashEnum hashType, IReadOnlyCollection<byte>? hash, StoredImageFormat imageFormat)
        {
            FilePath = filePath;
            HashType = hashType;
            Hash = hash.ToArray();
            ImageFormat = imageFormat;

            // Data is filled at construction so the record can be posted without a separate
            // serialize call.
            SerializeDataPrivate();
        }


        /// <summary>
        /// Returns the event's data as a string representation for logging
        /// </summary>
        /// <returns>
        /// string representation of the data in the event
        /// </returns>
        protected override string StringData()
        {
            return $"Image: {FilePath}";
        }

        private void SerializeDataPrivate()
        {
            // Layout: image format, Int32 path length, UTF-8 path, hash type, then hash bytes.
            var imageFormatBytes = UnderlyingEnumBitConverter.ToBytes(ImageFormat);
            var filePathBytes = System.Text.Encoding.UTF8.GetBytes(FilePath);
            var filePathSizeBytes = BitConverter.GetBytes(filePathBytes?.Length ?? 0);

            var hashAlgorithmBytes = UnderlyingEnumBitConverter.ToBytes(HashType);

            var dataSize = imageFormatBytes.Length;
            dataSize += filePathBytes?.Length ?? 0;
            dataSize += filePathSizeBytes.Length;
            dataSize += hashAlgorithmBytes.Length;
            dataSize += Hash?.Count ?? 0;

            Data = new byte[dataSize];
            // The fixed offsets 4, 8 and 12 assume the format and hash-type encodings each take
            // four bytes, and the Int32 length also takes four.
            imageFormatBytes.CopyTo(Data, 0);

            //Encode the string length into the message
            filePathSizeBytes.CopyTo(Data, 4);
            //copy the string into the message
            filePathBytes?.CopyTo(Data, 8);

            // Example: with a 10-byte path, the format is at 0-3, the length at 4-7, the path at
            // 8-17, the hash type at 18-21 and a 32-byte hash at 22-53, so Data is 54 bytes.
            hashAlgorithmBytes.CopyTo(Data, 8 + (filePathBytes?.Length ?? 0));

            Hash?.ToArray().CopyTo(Data, 12 + (filePathBytes?.Length ?? 0));
        }

        /// <summary>
        /// Calls the private method to serialize data.
        /// </summary>
        protected override void SerializeData()
        {
            SerializeDataPrivate();
        }

        /// <summary>
        /// Used to deserialize event data so that plugins can consume
        /// </summary>
        protected override void DeserializeData()
        {
            // Reading uses the sizes reported by the converter instead of the fixed write offsets.
            ImageFormat = UnderlyingEnumBitConverter.FromBytesWithSize<StoredImageFormat>(Data, out var imageFormatSize);
            
            // BitConverter uses the machine's byte order here and in the writer, so records are
            // read back with the same order they were written with.
            var filenameSize = BitConverter.ToInt32(Data, imageFormatSize);
            
            FilePath = Encoding.UTF8.GetString(Data, imageFormatSize + 4, filenameSize);

            //Reverse dance for hash type
            HashType = UnderlyingEnumBitConverter.FromBytesWithSize<HashEnum>(
                Data
                    .Skip(imageFormatSize + 4 + filenameSize)
                    .ToArray(),
                out var hashAlgorithmSize);

            // Only SHA-256 payloads are read; for any other type Hash stays unset, and the store
            // skips such records when listing.
            if (HashType == HashEnum.HashTypeSha256)
            {
                // SHA-256 always produces 32 bytes, so the hash length is not stored in the
                // record.
                var hash = new byte[32];
                Array.Copy(Data, imageFormatSize + 4 + filenameSize + hashAlgorithmSize, hash, 0, hash.Length);
                Hash = hash;
            }
        }
    }

    /// <summary>
    /// Event sent when we migration completes
    /// </summary>
    [EventRecord("{2F745901-11C2-4932-8C38-CAAFA59CF62A}", 1, 1)]
    [EventRecord("{EDEE94C0-C033-430E-8FB9-B59C49D80B7D}", 1, 1)]
    public class SecureImageStoreLegacyMigrationCompleteEvent : SecureEventRecord
    {
        /// <summary>
        /// Constructor for the serializer
        /// </summary>
        public SecureImageStoreLegacyMigrationCompleteEvent()
        {
            // The marker carries no data; its presence in the queue is the whole meaning of the
            // event.
            Severity = EventSeverity.Warning;
        }

        /// <summary>
        /// Returns the event's data as a string representation for logging
        /// </summary>
        /// <returns>
        /// string representation of the data in the event
        /// </returns>
        protected override string StringData()
        {
            return "Legacy migration complete";
        }
    }
}
