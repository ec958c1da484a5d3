/*
 * Drives ImageStoreFactory against a temporary folder with the stubbed HMAC signing. The tests
 * cover adding, listing and exporting legacy images, rejecting an image or hash file that has been
 * changed, and importing legacy images into the secure store once. Every store made over the same
 * folder sees the files that earlier stores wrote.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.TrustedDevice.Agent.Common.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Plugin.ImageStore;
using Torritix.TrustedDevice.Stubs;
using Xunit;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Tests
{
    public class ImageStoreFactoryTests
    {
        /// <summary>
        /// The two contents differ, so ordering and tamper checks can tell the images apart.
        /// </summary>
        private static readonly byte[] Older = { 1, 2, 3, 4, 5 };
        private static readonly byte[] Newer = { 9, 8, 7 };

        private static IImageStore LegacyStore(TempStore temp) =>
            new ImageStoreFactory().GetImageStore(temp.StoreFolder, new SignatureHelper(), new StandardErrorLogHelper());

        private static Tuple<bool, string, DateTime, byte[], byte[]> Add(IImageStore store, byte[] image)
        {
            using (var stream = new MemoryStream(image))
            {
                return store.AddImageToStore(stream, StoredImageFormat.BootBlock);
            }
        }

        /// <summary>Two legacy images added within the same second; the newer one from a captured boot block.</summary>
        private static IImageStore LegacyStoreWithTwoImages(TempStore temp)
        {
            // Older is usually stored within the same second, so Newer finds its name taken and
            // moves to the next second. For example, _140509 becomes _140510, so Newer sorts last.
            // The capture file lies outside the store folder, so it is never listed.
            var store = LegacyStore(temp);
            Add(store, Older);
            string capture = Path.Combine(temp.Root, "capture.bin");
            File.WriteAllBytes(capture, Newer);
            store.AddImageToStore(new BootBlockImageFile(capture), StoredImageFormat.BootBlock);
            return store;
        }

        [Fact]
        public void LegacyStoreAddsListsAndExportsSignedImages()
        {
            using (var temp = new TempStore())
            {
                var store = LegacyStore(temp);
                // Without images GetStoredImages is empty, so LastOrDefault gives null and the
                // export throws.
                Assert.Throws<ImageNotAvailableException>(() => store.ExportMostRecentImage(temp.ExportFolder));

                store = LegacyStoreWithTwoImages(temp);
                // This name makes StoredImageFile's constructor throw ArgumentException, which
                // GetStoredImages swallows, as it does for the .sig files.
                File.WriteAllText(Path.Combine(temp.StoreFolder, "notes.txt"), "not an image");

                var images = store.GetStoredImages().Cast<StoredImageFile>().ToList();
                Assert.Equal(2, images.Count);
                Assert.Equal(Newer, File.ReadAllBytes(images[1].ImagePath));
                Assert.True(File.Exists(images[1].HashPath));

                string latest = store.ExportMostRecentImage(temp.ExportFolder);
                Assert.Equal(Newer, File.ReadAllBytes(latest));

                // Without its hash file, GetStream throws ImageReadException.
                // ExportAllStoredImages logs it and skips the image, so it returns only the older
                // image's path.
                File.Delete(images[1].HashPath);
                Assert.Equal(new[] { Path.Combine(temp.ExportFolder, images[0].GetFileName()) }, store.ExportAllStoredImages(temp.ExportFolder));
            }
        }

        [Fact]
        public void LegacyImageOrHashFileChangedIsTampered()
        {
            using (var temp = new TempStore())
            {
                var store = LegacyStore(temp);
                var image = new StoredImageFile(Add(store, Older).Item2, new SignatureHelper());

                // The changed content no longer validates, and ExportAllStoredImages catches only
                // ImageReadException, so ImageTamperedException propagates.
                File.WriteAllBytes(image.ImagePath, Newer);
                Assert.Throws<ImageTamperedException>(() => store.ExportAllStoredImages(temp.ExportFolder));

                File.WriteAllBytes(image.ImagePath, Older);
                // The content is restored, but the signature is replaced with other bytes, so
                // validation still fails.
                File.WriteAllBytes(image.HashPath, new byte[32]);
                Assert.Throws<ImageTamperedException>(() => store.ExportMostRecentImage(temp.ExportFolder));
                // Export checks the image before File.Create, so neither failed export leaves a
                // file behind.
                Assert.Empty(Directory.GetFiles(temp.ExportFolder));
            }
        }

        [Fact]
        public void SecureStoreImportsLegacyImagesOnce()
        {
            using (var temp = new TempStore())
            {
                var legacyImages = LegacyStoreWithTwoImages(temp).GetStoredImages().ToList();
                var factory = new ImageStoreFactory();

                var store = (SecureImageStore)factory.GetSecureImageStore(temp.StoreFolder, temp.NewEventLog(), "ImageStore", new SignatureHelper(), new StandardErrorLogHelper());
                // The second open finds the migration recorded and must skip Import, which the
                // last assertion shows throws once the migration is complete.
                store = (SecureImageStore)factory.GetSecureImageStore(temp.StoreFolder, temp.NewEventLog(), "ImageStore", new SignatureHelper(), new StandardErrorLogHelper());

                Assert.True(store.MigrationCompleted());
                // The imported images keep their legacy paths and their oldest-first order.
                Assert.Equal(legacyImages.Select(i => i.ImagePath), store.GetStoredImages().Select(i => i.ImagePath));
                // The legacy side recomputes SHA-256 after checking the signature, while the
                // secure side returns the recorded hash.
                Assert.Equal(legacyImages.Select(i => i.GetHash(HashEnum.HashTypeSha256)), store.GetStoredImages().Select(i => i.GetHash(HashEnum.HashTypeSha256)));
                Assert.Equal(2, store.ExportAllStoredImages(temp.ExportFolder).Count);

                Assert.Throws<InvalidOperationException>(() => store.MarkMigrationComplete());
                Assert.Throws<InvalidOperationException>(() => store.Import(legacyImages));
            }
        }
    }
}
