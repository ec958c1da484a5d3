/*
 * Tests for the secure image store: adding images from a stream and deduplicating them, reading
 * records back through a store opened without a name, exporting with hash checks, refusing
 * boot-block file capture, and rejecting an unusable queue. Each test works inside a TempStore, so
 * stores built in one test share one folder and one event archive. Images are added through a
 * helper that repositions the stream before handing it over, and results are read from the
 * five-item tuple that AddImageToStore returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Torritix.TrustedDevice.Agent.Common.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Common.Events;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Sel.Interfaces;
using Torritix.TrustedDevice.Stubs;
using Xunit;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Tests
{
    public class SecureImageStoreTests
    {
        /// <summary>
        /// Two distinct payloads, so the tests can tell apart a repeated image from a new one.
        /// </summary>
        private static readonly byte[] BootBlock = { 1, 2, 3, 4, 5 };
        private static readonly byte[] MemoryCopy = { 9, 8, 7 };

        /// <summary>
        /// Item1 reports whether the image was newly stored, Item2 is its file path, Item3 its
        /// capture time and Item4 its SHA-256 hash, as the assertions below check.
        /// </summary>
        private static Tuple<bool, string, DateTime, byte[], byte[]> Add(SecureImageStore store, byte[] image, StoredImageFormat format)
        {
            using (var stream = new MemoryStream(image))
            {
                // The stream is left at offset 2 on purpose; the tests still expect all five bytes
                // of BootBlock in the stored file, so the store must read the stream from its
                // start.
                stream.Seek(2, SeekOrigin.Begin);
                return store.AddImageToStore(stream, format);
            }
        }

        [Fact]
        public void AddFromStreamStoresNewImageOnceAndFindsItAgain()
        {
            using (var temp = new TempStore())
            {
                var store = temp.NewStore();
                var added = Add(store, BootBlock, StoredImageFormat.BootBlock);

                Assert.True(added.Item1);
                Assert.Equal(StoredImageFormat.BootBlock, ImageNameFormatter.DestructureFileName(Path.GetFileName(added.Item2)).Item1);
                Assert.Equal(BootBlock, File.ReadAllBytes(added.Item2));
                Assert.Equal(SHA256.Create().ComputeHash(BootBlock), added.Item4);

                // Adding identical bytes again gives false with the same path and hash, and the
                // store still lists a single image.
                var again = Add(store, BootBlock, StoredImageFormat.BootBlock);
                Assert.False(again.Item1);
                Assert.Equal(added.Item2, again.Item2);
                Assert.Equal(added.Item4, again.Item4);
                Assert.Single(store.GetStoredImages());

                // Different bytes under the same format must get a new path and leave the first
                // file untouched.
                var other = Add(store, MemoryCopy, StoredImageFormat.BootBlock);
                Assert.NotEqual(added.Item2, other.Item2);
                Assert.Equal(BootBlock, File.ReadAllBytes(added.Item2));
            }
        }

        [Fact]
        public void ReadOnlyStoreListsRecordsFromTheArchiveAndRefusesWrites()
        {
            using (var temp = new TempStore())
            {
                var added = Add(temp.NewStore(), BootBlock, StoredImageFormat.BootBlock);

                // Built without the name argument, this store can list what the first store
                // recorded in the shared archive but throws on both AddImageToStore and Import.
                var readOnly = new SecureImageStore(temp.StoreFolder, temp.NewEventLog(), new StandardErrorLogHelper());
                var image = Assert.Single(readOnly.GetStoredImages());
                Assert.Equal(added.Item2, image.ImagePath);
                Assert.Equal(added.Item4, image.GetHash(HashEnum.HashTypeSha256));
                // The recorded capture time may trail the add result by up to five seconds.
                Assert.InRange(image.ImageCaptureTime, added.Item3, added.Item3.AddSeconds(5));

                Assert.Throws<InvalidOperationException>(() => Add(readOnly, MemoryCopy, StoredImageFormat.MemoryCopy));
                Assert.Throws<InvalidOperationException>(() => readOnly.Import(readOnly.GetStoredImages()));
                Assert.Single(readOnly.GetStoredImages());
            }
        }

        [Fact]
        public void ExportsCheckEachImageAgainstItsRecordedHash()
        {
            using (var temp = new TempStore())
            {
                var store = temp.NewStore();
                // With nothing stored, exporting the most recent image returns null.
                Assert.Null(store.ExportMostRecentImage(temp.ExportFolder));

                var first = Add(store, BootBlock, StoredImageFormat.BootBlock);
                var latest = Add(store, MemoryCopy, StoredImageFormat.MemoryCopy);

                string exported = store.ExportMostRecentImage(temp.ExportFolder)!;
                Assert.Equal(Path.Combine(temp.ExportFolder, Path.GetFileName(latest.Item2)), exported);
                Assert.Equal(MemoryCopy, File.ReadAllBytes(exported));

                // A stored file that is deleted is left out of the export list rather than failing
                // it.
                File.Delete(first.Item2);
                Assert.Equal(new[] { exported }, store.ExportAllStoredImages(temp.ExportFolder));

                // Overwriting a stored file with other bytes breaks its recorded hash, so
                // exporting throws ImageTamperedException.
                File.WriteAllBytes(latest.Item2, BootBlock);
                Assert.Throws<ImageTamperedException>(() => store.ExportAllStoredImages(temp.ExportFolder));
            }
        }

        [Fact]
        public void AddFromBootBlockFileNeedsWindowsAcls()
        {
            using (var temp = new TempStore())
            {
                var bootBlock = new RecordingBootBlock();
                var store = temp.NewStore();

                // The call fails before copying, so no record, no store file and no copy target
                // exist afterwards; CopiedTo stays null and File.Exists returns false.
                Assert.Throws<PlatformNotSupportedException>(() => store.AddImageToStore(bootBlock, StoredImageFormat.BootBlock));
                Assert.Empty(store.GetStoredImages());
                Assert.Empty(Directory.GetFiles(temp.StoreFolder));
                Assert.False(File.Exists(bootBlock.CopiedTo));
            }
        }

        [Fact]
        public void RefusesAQueueThatCannotBeConsumed()
        {
            // A queue that can only Post is rejected by the constructor with ArgumentException.
            Assert.Throws<ArgumentException>(() => new SecureImageStore("store", new PostOnlyQueue(), "ImageStore", new StandardErrorLogHelper()));
        }

        /// <summary>A captured boot block that remembers where the store copied it.</summary>
        private class RecordingBootBlock : IBootBlockImageFile
        {
            public string? CopiedTo;

            /// <summary>
            /// The assignment inside the call records the target path before the bytes are written.
            /// </summary>
            public void CopyTo(string path) => File.WriteAllBytes(CopiedTo = path, BootBlock);
        }

        private class PostOnlyQueue : IEventQueue
        {
            public void Post(SecureEventRecord record)
            {
            }
        }
    }
}
