using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Plugin.ImageStore;
using Torritix.TrustedDevice.SelCrypt.Cryptography;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    /// <summary>
    /// The older image store: each image is a file in the store folder with its signed hash file
    /// beside it.
    /// </summary>
    public class LegacyImageStore : IImageStore
    {
        private readonly string StoreLocation;
        private readonly ILegacySignatureHelper LegacySignatureHelper;
        private readonly ILogHelper LogHelper;

        /// <summary>
        /// Opens the legacy store in a folder
        /// </summary>
        /// <param name="storeLocation">Folder of the images</param>
        /// <param name="legacySignatureHelper">Signs and validates the hash files</param>
        /// <param name="logHelper">log helper for error logging</param>
        public LegacyImageStore(string storeLocation, ILegacySignatureHelper legacySignatureHelper, ILogHelper logHelper)
        {
            StoreLocation = storeLocation;
            LegacySignatureHelper = legacySignatureHelper;
            LogHelper = logHelper;
        }

        /// <inheritdoc/>
        public Tuple<bool, string, DateTime, byte[], byte[]> AddImageToStore(IBootBlockImageFile bootBlockFile, StoredImageFormat format)
        {
            if (bootBlockFile is null)
            {
                throw new ArgumentNullException(nameof(bootBlockFile));
            }

            string tempfn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            bootBlockFile.CopyTo(tempfn);
            try
            {
                using (FileStream fs = File.OpenRead(tempfn))
                {
                    return AddImageToStore(fs, format);
                }
            }
            finally
            {
                File.Delete(tempfn);
            }
        }

        /// <inheritdoc/>
        public Tuple<bool, string, DateTime, byte[], byte[]> AddImageToStore(Stream stream, StoredImageFormat format)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            Directory.CreateDirectory(StoreLocation);
            DateTime captureTime = DateTime.UtcNow;
            // A name already taken within the same second moves on to the next free second, so
            // no image overwrites another.
            while (File.Exists(Path.Combine(StoreLocation, ImageNameFormatter.CreateFileName(format, captureTime))))
            {
                captureTime = captureTime.AddSeconds(1);
            }

            var image = new StoredImageFile(Path.Combine(StoreLocation, ImageNameFormatter.CreateFileName(format, captureTime)), LegacySignatureHelper);
            using (FileStream outfs = File.Create(image.ImagePath))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(outfs);
            }

            stream.Seek(0, SeekOrigin.Begin);
            byte[] hash = new TorritixSha256().Hash(stream);
            File.WriteAllBytes(image.HashPath, LegacySignatureHelper.SignatureCreator.CreateSignature(hash));
            LogHelper?.LogDebug($"Stored legacy image \"{image.ImagePath}\" [image store: \"{StoreLocation}\"]");

            return new Tuple<bool, string, DateTime, byte[], byte[]>(true, image.ImagePath, captureTime, hash, hash);
        }

        /// <summary>
        /// Lists the images in the store folder, oldest first
        /// </summary>
        /// <returns>The images, as <see cref="StoredImageFile"/></returns>
        public IEnumerable<IImageMetadata> GetStoredImages()
        {
            if (!Directory.Exists(StoreLocation))
            {
                return Enumerable.Empty<IImageMetadata>();
            }

            var images = new List<StoredImageFile>();
            foreach (string path in Directory.GetFiles(StoreLocation))
            {
                // Hash files and anything else not named as an image are passed over.
                try
                {
                    images.Add(new StoredImageFile(path, LegacySignatureHelper));
                }
                catch (ArgumentException)
                {
                }
            }

            return images.OrderBy(image => image.ImageCaptureTime);
        }

        /// <summary>
        /// Exports every image that can be read
        /// </summary>
        /// <param name="exportCapturePath">destination path</param>
        /// <returns>Paths of the exported images</returns>
        /// <exception cref="ImageTamperedException">An image does not match its signed hash file</exception>
        public List<string> ExportAllStoredImages(string exportCapturePath)
        {
            var result = new List<string>();
            foreach (var image in GetStoredImages())
            {
                try
                {
                    result.Add(image.Export(exportCapturePath));
                }
                catch (ImageReadException e)
                {
                    LogHelper?.LogException($"Skipped unreadable image \"{image.ImagePath}\"", e);
                }
            }

            return result;
        }

        /// <summary>
        /// Exports the newest image
        /// </summary>
        /// <param name="exportCapturePath">destination path</param>
        /// <returns>Path of the exported image</returns>
        /// <exception cref="ImageNotAvailableException">The store holds no image</exception>
        public string ExportMostRecentImage(string exportCapturePath)
        {
            var latest = GetStoredImages().LastOrDefault() ?? throw new ImageNotAvailableException();
            return latest.Export(exportCapturePath);
        }
    }
}
