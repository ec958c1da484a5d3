/*
 * Checks that ImageNameFormatter turns a format and capture time into a file name and parses that
 * name back to the same pair, that it rejects names whose parts do not fit, and that a hash
 * event's raw bytes survive Deserialize followed by Serialize.
 */
using System;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Xunit;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Tests
{
    public class EventsTests
    {
        [Theory]
        [InlineData(StoredImageFormat.BootBlock, "BIOSImageCapture03022024_140509.rcv")]
        [InlineData(StoredImageFormat.MemoryCopy, "BIOSImageCaptureBVS03022024_140509.bv")]
        public void FileNamesParseBack(StoredImageFormat format, string expected)
        {
            // 2 March 2024 at 14:05:09 becomes "03022024_140509", that is month, day and year
            // followed by hours, minutes and seconds.
            var captured = new DateTime(2024, 3, 2, 14, 5, 9);

            string name = ImageNameFormatter.CreateFileName(format, captured);

            Assert.Equal(expected, name);
            Assert.Equal(Tuple.Create(format, captured), ImageNameFormatter.DestructureFileName(name));
        }

        /// <summary>
        /// The cases are a prefix that does not fit the extension, a hash-file suffix, a missing
        /// date, month 13 and a wrong prefix.
        /// </summary>
        [Theory]
        [InlineData("BIOSImageCaptureBVS03022024_140509.rcv")]
        [InlineData("BIOSImageCapture03022024_140509.bv")]
        [InlineData("BIOSImageCapture03022024_140509.rcv.sig")]
        [InlineData("BIOSImageCapture_140509.rcv")]
        [InlineData("BIOSImageCapture13022024_140509.rcv")]
        [InlineData("Capture03022024_140509.rcv")]
        public void MalformedFileNamesAreRejected(string name)
        {
            Assert.Throws<ArgumentException>(() => ImageNameFormatter.DestructureFileName(name));
        }

        [Fact]
        public void HashEventSerializesToItsRawHash()
        {
            byte[] hash = { 1, 2, 3 };

            Assert.Equal(hash, SHA256HashEvent.Serialize(SHA256HashEvent.Deserialize(hash)));
        }
    }
}
