using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.Events;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Plugin.ImageStore;
using Torritix.TrustedDevice.SelCrypt.Cryptography;
using Torritix.TrustedDevice.Sel.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    /// <summary>
    /// Represents a secure image store.  Will add images to
    /// a directory on disk
    /// </summary>
    public class SecureImageStore : IImageStore, Interfaces.IImageStoreImporter
    {
        private readonly string StoreLocation;
        private readonly IEventQueue? EventQueue;
        private readonly IConsumerEventQueue ConsumerEventQueue;
        private readonly string? Providername;
        private readonly ILogHelper LogHelper;

        /// <summary>
        /// File security to be set on every added file
        /// </summary>
        public FileSecurity FileSecurity { get; set; }

        /// <summary>
        /// Directory security to be set when creating store
        /// </summary>
        public DirectorySecurity DirectorySecurity { get; set; }

        /// <summary>
        /// Opens an image store within the specified Secure Event Queue
        /// </summary>
        /// <param name="storeLocation">Store to open</param>
        /// <param name="eventQueue">An event queue that can be both produced to and consumed from</param>
        /// <param name="providerName">The provider's event source name</param>
        /// <param name="logHelper">log helper for error logging</param>
        /// <exception cref="ArgumentNullException">Event queue ref is null</exception>
        /// <exception cref="ArgumentException">Can't consume from the event queue</exception>
        public SecureImageStore(string storeLocation, IEventQueue eventQueue, string providerName, ILogHelper logHelper)
        {
            if (eventQueue is null)
            {
                throw new ArgumentNullException(nameof(eventQueue), "Failed to open image store, event queue null");
            }

            // The queue must also be consumable, because duplicate detection and listing read back
            // the events this store posts.
            if (eventQueue is IConsumerEventQueue c)
            {
                StoreLocation = storeLocation;
                EventQueue = eventQueue;
                ConsumerEventQueue = c;
                Providername = providerName;
                LogHelper = logHelper;
                FileSecurity = DefaultSecurity.GetDefaultFileSecurity();
                DirectorySecurity = DefaultSecurity.GetDefaultDirectoryFileSecurity();
            }
            else
            {
                throw new ArgumentException("Failed to open image store, event queue cannot be consumed", nameof(eventQueue));
            }
        }

        /// <summary>
        /// Opens an image store within the specified event queue
        /// </summary>
        /// <param name="storeLocation">location of the image store</param>
        /// <param name="eventQueue">a consumer from the event queue</param>
        /// <param name="logHelper">log helper for error logging</param>
        /// <remarks>Used to read only, can't write to this store</remarks>
        /// <exception cref="ArgumentNullException">Store location is null</exception>
        /// <exception cref="ArgumentNullException">Event queue ref is null</exception>
        public SecureImageStore(string storeLocation, IConsumerEventQueue eventQueue, ILogHelper logHelper)
        {
            // This store has no producer queue and no provider name, so adding or importing images
            // throws InvalidOperationException; it can only list and export.
            StoreLocation = storeLocation ?? throw new ArgumentNullException(nameof(storeLocation), "Failed to open image store, storeLocation null");
            EventQueue = null;
            ConsumerEventQueue = eventQueue ?? throw new ArgumentNullException(nameof(eventQueue), "Failed to open image store, event queue null");
            Providername = null;
            LogHelper = logHelper;
            FileSecurity = DefaultSecurity.GetDefaultFileSecurity();
            DirectorySecurity = DefaultSecurity.GetDefaultDirectoryFileSecurity();
        }


        /// <summary>
        /// Add a boot block image file to the store
        /// </summary>
        /// <param name="bootBlockFile">Boot block image file to add</param>
        /// <param name="format"> Image file format BIOS </param>
        /// <returns>
        /// a tuple consisting of:
        ///  1. A boolean to say if it is a new image or not
        ///  2. A path to the file in the store
        ///  3. Date and Time the image was captured
        ///  4. Actual image hash
        ///  5. hash with the boot block sub header excluded
        /// </returns>
        /// <exception cref="ArgumentNullException">bootBlockFile is null</exception>
        /// <exception cref="Exception">Failed to create the store directory</exception>
        public Tuple<bool, string, DateTime, byte[], byte[]> AddImageToStore(IBootBlockImageFile bootBlockFile, StoredImageFormat format)
        {
            //verify input
            if (bootBlockFile is null)
            {
                throw new ArgumentNullException(nameof(bootBlockFile));
            }

            //Create a new image to store
            string tempfn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The image is copied to a uniquely named temp file and given the store's file
            // security before it is read, so the hashing and copying below never touch the
            // caller's source file.
            bootBlockFile.CopyTo(tempfn);
            try
            {
                FileInfo tempFileInfo = new FileInfo(tempfn);
                tempFileInfo.SetAccessControl(FileSecurity);

                // The stream stays open until the stream overload has hashed and copied it, and is
                // closed after it returns; the temp copy is then deleted, whether or not it was added.
                using (FileStream fs = System.IO.File.OpenRead(tempfn))
                {
                    return AddImageToStore(fs, format);
                }
            }
            finally
            {
                System.IO.File.Delete(tempfn);
            }
        }

        /// <summary>
        /// Add stream method
        /// </summary>
        /// <param name="stream">Stream to add to the image store</param>
        /// <param name="format">Image file format BIOS or FW</param>
        /// <returns>
        /// A tuple consisting of
        /// 1. A boolean to say if it is a new image or not
        /// 2. A path to the file in the store
        /// 3. Date and Time the image was captured
        /// 4. Actual image hash
        /// 5. hash with the boot block sub header excluded
        /// </returns>
        public Tuple<bool, string, DateTime, byte[], byte[]> AddImageToStore(Stream stream, StoredImageFormat format)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            try
            {
                // Security is applied only when this call creates the directory; an existing
                // directory keeps whatever access rules it already has.
                if (!Directory.Exists(StoreLocation))
                {
                    Directory.CreateDirectory(StoreLocation);
                    var storeInfo = new DirectoryInfo(StoreLocation);
                    storeInfo.SetAccessControl(DirectorySecurity);
                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged and rethrown, so no file or event is written for this
                // image.
                LogHelper?.LogException($"Failed to create directory \"{StoreLocation}\"", ex);
                throw;
            }

            var hasher = new TorritixSha256();
            // The caller may pass a stream at any position; hashing from the start keeps the hash
            // equal to the whole image.
            stream.Seek(0, SeekOrigin.Begin);
            var newHash = hasher.Hash(stream);

            IImageMetadata? oldImage = null;
            // Every recorded image is scanned without stopping early, so if the log holds the same
            // hash more than once, the last record wins.
            foreach (var image in this.GetStoredImages())
            {
                if (image.GetHash(Agent.Common.Events.HashEnum.HashTypeSha256).SequenceEqual(newHash))
                {
                    oldImage = image;
                }
            }

            if (oldImage is null)
            {
                // A read-only store refuses the image before its file is written, so no unrecorded
                // file is left in the store.
                if (Providername is null)
                {
                    throw new InvalidOperationException("Failed to add image to store. Providername is null.");
                }

                // The name is built from the UTC capture time, so a new image whose name is already
                // taken within the same second is named after the next free second instead of
                // overwriting the earlier image.
                DateTime captureTime = DateTime.UtcNow;
                string filename = ImageNameFormatter.CreateFileName(format, captureTime);
                string filepath = Path.Combine(this.StoreLocation, filename);
                for (int seconds = 1; File.Exists(filepath); seconds++)
                {
                    filepath = Path.Combine(this.StoreLocation, ImageNameFormatter.CreateFileName(format, captureTime.AddSeconds(seconds)));
                }
                using (FileStream outfs = System.IO.File.Open(filepath, FileMode.Create, FileAccess.Write))
                {
                    // Rewind again because hashing left the stream at its end.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(outfs);
                    outfs.Flush();
                }

                // add image store event
                AddImageToEventQueue(filepath, stream, format);

                // Return value
                return new Tuple<bool, string, DateTime, byte[], byte[]>(
                    true,
                    filepath,
                    captureTime,
                    newHash,
                    newHash);
            }

            {
                // The image hash and the second hash are returned as the same value; no sub-header
                // is excluded here.
                var hash = oldImage.GetHash(Agent.Common.Events.HashEnum.HashTypeSha256);
                return new Tuple<bool, string, DateTime, byte[], byte[]>(
                    false,
                    oldImage.ImagePath,
                    oldImage.ImageCaptureTime,
                    hash,
                    hash);
            }
        }

        /// <summary>
        /// Export all images available to the provided directory
        /// </summary>
        /// <param name="exportCapturePath">destination path</param>
        /// <returns>List of localized image file names</returns>
        public List<string> ExportAllStoredImages(string exportCapturePath)
        {
            var result = new List<string>();

            // Only missing files are skipped; any other read or write error stops the export and
            // is passed to the caller.
            foreach (var image in GetStoredImages())
            {
                // Perform best effort export - if we can't read or find one of the images, skip it and continue exporting
                // the rest
                try
                {
                    result.Add(image.Export(exportCapturePath));
                }
                catch (FileNotFoundException) { }
            }

            return result;
        }

        /// <summary>
        /// Export the most recent image
        /// </summary>
        /// <param name="exportCapturePath">destination path</param>
        /// <returns>localized image file path</returns>
        public string? ExportMostRecentImage(string exportCapturePath)
        {
            var images = GetStoredImages();

            IImageMetadata latest;
            try
            {
                // Last() depends on the order the queue returns events, and it throws on an empty
                // store, which is reported as null.
                latest = images.Last();
            }
            catch (InvalidOperationException)
            {
                return null;
            }

            return latest.Export(exportCapturePath);
        }

        /// <summary>
        /// Get all stored images
        /// </summary>
        /// <returns>An iterator over the stored images</returns>
        public IEnumerable<IImageMetadata> GetStoredImages()
        {
            // This is a lazy iterator, so each enumeration fetches the queue again and sees events
            // posted since the last pass.
            foreach (var evt in ConsumerEventQueue.Fetch())
            {
                if (evt is SecureImageStoreNewImageEvent newImage)
                {
                    // Records with a hash type this build does not know, or with no hash, are
                    // logged and left out rather than failing the whole listing.
                    if (Enum.IsDefined(newImage.HashType.GetType(), newImage.HashType))
                    {
                        if (newImage.Hash is not null)
                        {
                            LogHelper?.LogDebug($"Read stored image: \"{newImage.FilePath}\" with {newImage.HashType} hash {newImage.Hash} captured at {newImage.Timestamp} [image store: \"{StoreLocation}\"]");

                            // The capture time is the event's own timestamp, not a value stored in
                            // the event payload.
                            yield return new SecureImageMetadata(
                                evt.Timestamp,
                                newImage.FilePath,
                                new Events.SHA256HashEvent(newImage.Hash.ToArray()));
                        }
                        else
                        {
                            LogHelper.LogError("Image capture is missing hash, skipping record");
                        }
                    }
                    else
                    {
                        LogHelper.LogError($"Unknown hash type: {(int)newImage.HashType}, skipping record");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if migration has completed, false otherwise
        /// </summary>
        public bool MigrationCompleted()
        {
            foreach (var evt in ConsumerEventQueue.Fetch())
            {
                if (evt is SecureImageStoreLegacyMigrationCompleteEvent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks the migration complete event in the event queue so that it is possible later
        /// to check if migration has completed
        /// </summary>
        public void MarkMigrationComplete()
        {
            // Completion can be recorded only once; a second call throws instead of posting a
            // duplicate marker.
            if (MigrationCompleted())
            {
                throw new InvalidOperationException();
            }

            EventQueue.Post(new SecureImageStoreLegacyMigrationCompleteEvent());
            LogHelper?.LogDebug($"Logged migration complete event [image store: \"{StoreLocation}\"]");
        }

        private void AddImageToEventQueue(string filePath, Stream imageContent, StoredImageFormat format)
        {
            if (Providername is null)
            {
                throw new InvalidOperationException("Failed to add image to event queue. Providername is null.");
            }

            var hasher = new TorritixSha256();
            // The image is hashed here again from its start, so imported streams are also measured
            // from their first byte.
            imageContent.Seek(0, SeekOrigin.Begin);
            var hash = new Events.SHA256HashEvent(hasher.Hash(imageContent));

            EventQueue.Post(new SecureImageStoreNewImageEvent(
                filePath,
                hash.HashType,
                hash.Hash,
                format));

            LogHelper?.LogDebug($"Logged new image \"{filePath}\" with {hash.HashType} hash {hash.Hash} and format {format} [image store: \"{StoreLocation}\"]");
        }

        /// <summary>
        /// Import images into image store's event queue
        /// </summary>
        /// <param name="images">images to import</param>
        public void Import(IEnumerable<IImageMetadata> images)
        {
            if (Providername is null)
            {
                throw new InvalidOperationException("Failed to import images. Providername is null.");
            }

            if (MigrationCompleted())
            {
                throw new InvalidOperationException("Migration complete, cannot import more images");
            }

            // A null list imports nothing and throws nothing.
            if (images is not null)
            {
                foreach (var img in images)
                {
                    // Only StoredImageFile entries carry a readable stream and a format, so other
                    // metadata types are skipped.
                    if (img is StoredImageFile f)
                    {
                        Stream? fs = null;
                        try
                        {
                            fs = f.GetStream();
                            AddImageToEventQueue(f.ImagePath, fs, f.ImageFormat);
                        }
                        finally
                        {
                            // Each image stream is closed even if posting its event throws, and
                            // that exception still ends the import.
                            fs?.Dispose();
                        }
                    }
                }
            }
        }
    }
}
