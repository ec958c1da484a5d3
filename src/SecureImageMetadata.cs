using System;
using System.IO;
using System.Linq;
using Torritix.TrustedDevice.Agent.Common.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.SelCrypt.Cryptography;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    /// <summary>
    /// An image recorded in the secure event log; its content is checked against the recorded hash
    /// before it leaves the store.
    /// </summary>
    public class SecureImageMetadata : IImageMetadata
    {
        private readonly SHA256HashEvent RecordedHash;

        /// <summary>
        /// Describes a recorded image
        /// </summary>
        /// <param name="imageCaptureTime">Time the image was recorded</param>
        /// <param name="imagePath">Path of the image in the store</param>
        /// <param name="recordedHash">Hash recorded with the image</param>
        public SecureImageMetadata(DateTime imageCaptureTime, string imagePath, SHA256HashEvent recordedHash)
        {
            ImageCaptureTime = imageCaptureTime;
            ImagePath = imagePath;
            RecordedHash = recordedHash;
        }

        /// <inheritdoc/>
        public DateTime ImageCaptureTime { get; }

        /// <inheritdoc/>
        public string ImagePath { get; }

        /// <summary>
        /// Copies the image into <paramref name="outputPath"/> under its own file name
        /// </summary>
        /// <returns>Path of the copy</returns>
        /// <exception cref="FileNotFoundException">The image is missing</exception>
        /// <exception cref="ImageTamperedException">The image no longer matches its recorded hash</exception>
        public string Export(string outputPath)
        {
            byte[] content = File.ReadAllBytes(ImagePath);
            using (var stream = new MemoryStream(content))
            {
                if (!new TorritixSha256().Hash(stream).SequenceEqual(RecordedHash.Hash!))
                {
                    throw new ImageTamperedException(ImagePath, BitConverter.ToString(RecordedHash.Hash!.ToArray()));
                }
            }

            string exportPath = Path.Combine(outputPath, GetFileName());
            File.WriteAllBytes(exportPath, content);
            return exportPath;
        }

        /// <inheritdoc/>
        /// <exception cref="ArgumentException">No hash of that type was recorded</exception>
        public byte[] GetHash(HashEnum hash)
        {
            if (hash != RecordedHash.HashType)
            {
                throw new ArgumentException($"No {hash} hash recorded", nameof(hash));
            }

            return RecordedHash.Hash!.ToArray();
        }

        /// <inheritdoc/>
        public HashEnum? GetPreferredHashType() => RecordedHash.HashType;

        /// <inheritdoc/>
        public string GetFileName() => Path.GetFileName(ImagePath);
    }
}
