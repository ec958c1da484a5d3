using System;
using System.IO;
using Torritix.TrustedDevice.Agent.Common.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.SelCrypt.Cryptography;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    /// <summary>
    /// An image of the legacy store. Its format and capture time come from its file name, and
    /// beside it lies its signed hash file, which every read of the image is checked against.
    /// </summary>
    public class StoredImageFile : IImageMetadata
    {
        private readonly ILegacySignatureHelper LegacySignatureHelper;

        /// <summary>
        /// Describes a legacy image file
        /// </summary>
        /// <param name="imagePath">Path of the image, named by <see cref="ImageNameFormatter"/></param>
        /// <param name="legacySignatureHelper">Validates the signed hash file</param>
        /// <exception cref="ArgumentException">The file name is not an image name</exception>
        public StoredImageFile(string imagePath, ILegacySignatureHelper legacySignatureHelper)
        {
            var nameParts = ImageNameFormatter.DestructureFileName(Path.GetFileName(imagePath));
            ImagePath = imagePath;
            HashPath = imagePath + ".sig";
            ImageFormat = nameParts.Item1;
            ImageCaptureTime = nameParts.Item2;
            LegacySignatureHelper = legacySignatureHelper;
        }

        /// <inheritdoc/>
        public DateTime ImageCaptureTime { get; }

        /// <inheritdoc/>
        public string ImagePath { get; }

        /// <summary>Path of the signed hash file</summary>
        public string HashPath { get; }

        /// <summary>Format of the image</summary>
        public StoredImageFormat ImageFormat { get; }

        /// <summary>
        /// Reads the image and checks it against its signed hash file
        /// </summary>
        /// <returns>The image's content</returns>
        /// <exception cref="ImageReadException">The image or its hash file cannot be read</exception>
        /// <exception cref="ImageTamperedException">The image does not match its signed hash file</exception>
        public Stream GetStream()
        {
            byte[] content;
            byte[] signature;
            try
            {
                content = File.ReadAllBytes(ImagePath);
                signature = File.ReadAllBytes(HashPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ImageReadException(e);
            }

            var stream = new MemoryStream(content);
            if (!LegacySignatureHelper.SignatureValidator.ValidateSignature(new TorritixSha256().Hash(stream), signature))
            {
                throw new ImageTamperedException(ImagePath, HashPath);
            }

            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <inheritdoc/>
        public string Export(string outputPath)
        {
            string exportPath = Path.Combine(outputPath, GetFileName());
            using (Stream image = GetStream())
            using (FileStream output = File.Create(exportPath))
            {
                image.CopyTo(output);
            }

            return exportPath;
        }

        /// <inheritdoc/>
        /// <exception cref="ArgumentException">Not a SHA-256 request</exception>
        public byte[] GetHash(HashEnum hash)
        {
            if (hash != HashEnum.HashTypeSha256)
            {
                throw new ArgumentException($"No {hash} hash for legacy images", nameof(hash));
            }

            using (Stream image = GetStream())
            {
                return new TorritixSha256().Hash(image);
            }
        }

        /// <inheritdoc/>
        public HashEnum? GetPreferredHashType() => HashEnum.HashTypeSha256;

        /// <inheritdoc/>
        public string GetFileName() => Path.GetFileName(ImagePath);
    }
}
