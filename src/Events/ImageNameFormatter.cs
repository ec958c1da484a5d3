using System;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events
{
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Builds names as base + type tag + timestamp + extension and parses them back; both
    /// directions must agree on every constant here.
    /// </summary>
    public static class ImageNameFormatter
    {
        private const string ImageCaptureFileBaseName = "BIOSImageCapture";
        private const string BootBlockImageStoreFileExtension = "rcv";
        /// <summary>
        /// Boot block names carry no type tag, so parsing expects nothing between the base name and
        /// the timestamp.
        /// </summary>
        private const string BootBlockImageTypeName = "";
        private const string LiveImageCaptureFileExtension = "bv";
        private const string LiveImageTypeName = "BVS";
        // Format characters used below, see https://msdn.microsoft.com/en-us/library/8kb3ddd4(v=vs.110).aspx for full description
        // dd - 2 digit day of month from 01 through 31.
        // MM - numeric of the month, numbers less than ten are prefixed with 0 to format to 2 digit width.
        // yyyy - Year with century as a four digit number
        // HH - Hours expressed in the 24 hour format from 00 to 23
        // mm - numeric of minutes, numbers less than ten are prefixed with 0 to format to 2 digit width.
        // ss - numeric of seconds, numbers less than ten are prefixed with 0 to format to 2 digit width.
        // '_' - single quotes make the enclosed _ a literal part of the formatter
        private const string DateTimeFormatString = "MMddyyyy'_'HHmmss";
        /// <summary>
        /// Must equal the rendered length of DateTimeFormatString: 8 date digits, one underscore, 6
        /// time digits.
        /// </summary>
        private const int DateTimeFileNameLength = 15;

        /// <summary>Gets base name for both boot block and live image based on image type</summary>
        /// <param name="classifier"><see cref="StoredImageFormat"/> value representing the type of image</param>
        /// <returns>Base name for both boot block and live image based on image type</returns>
        private static string GetBaseFileName(StoredImageFormat classifier)
        {
            string baseImageFileName = ImageCaptureFileBaseName;

            // An unknown classifier falls through with no tag; GetFileExt then throws for it in
            // CreateFileName.
            switch (classifier)
            {
                case StoredImageFormat.BootBlock:
                    baseImageFileName += BootBlockImageTypeName;
                    break;

                case StoredImageFormat.MemoryCopy:
                    baseImageFileName += LiveImageTypeName;
                    break;
            }

            return baseImageFileName;
        }

        /// <summary>Get filename extension between boot block and live image types</summary>
        /// <param name="classifier"><see cref="StoredImageFormat"/> value representing the type of image</param>
        /// <returns>filename extension</returns>
        private static string GetFileExt(StoredImageFormat classifier)
        {
            switch (classifier)
            {
                case StoredImageFormat.BootBlock:
                    return BootBlockImageStoreFileExtension;

                case StoredImageFormat.MemoryCopy:
                    return LiveImageCaptureFileExtension;

                default:
                    throw new ArgumentException("Not a known image classifier value", nameof(classifier));
            }
        }

        /// <summary>Extracts the image extension and the preceding filename</summary>
        /// <param name="fileName">Filename</param>
        /// <returns>Tuple of the file extension and <see cref="StoredImageFormat"/> of the associated value</returns>
        /// <exception cref="ArgumentException"><paramref name="fileName"/> doesn't have a known extension</exception>
        private static Tuple<string, StoredImageFormat> ExtractFileExtension(string fileName)
        {
            string fileExtension = Path.GetExtension(fileName);

            // Path.GetExtension returns an empty string when there is no extension, which skips
            // the switch and throws below.
            if (fileExtension.StartsWith("."))
            {
                // Extension match is case-sensitive, so "RCV" or "BV" is rejected.
                switch (fileExtension.Remove(0, 1))     // Extension without '.' prefix
                {
                    case BootBlockImageStoreFileExtension:
                        return new Tuple<string, StoredImageFormat>(
                            Path.GetFileNameWithoutExtension(fileName),
                            StoredImageFormat.BootBlock);

                    case LiveImageCaptureFileExtension:
                        return new Tuple<string, StoredImageFormat>(
                            Path.GetFileNameWithoutExtension(fileName),
                            StoredImageFormat.MemoryCopy);
                }
            }

            throw new ArgumentException("No known extension", nameof(fileName));
        }

        /// <summary>Convert <see cref="DateTime"/> object into file name timestamp format</summary>
        /// <param name="dateTime"><see cref="DateTime"/> object to convert</param>
        /// <returns>Timestamp string</returns>
        public static string ConvertDateTimeToFileNamePart(DateTime dateTime)
        {
            // Invariant culture keeps digits and separators fixed regardless of the machine's
            // regional settings.
            return dateTime.ToString(DateTimeFormatString, CultureInfo.InvariantCulture);
        }

        /// <summary>Convert the file name timestamp format into a <see cref="DateTime"/></summary>
        /// <param name="dateTimeString">File name timestamp</param>
        /// <returns><see cref="DateTime"/> object expressed by the <paramref name="dateTimeString"/></returns>
        public static DateTime ConvertFileNamePartToDateTime(string dateTimeString)
        {
            // Throws FormatException on any mismatch; DestructureFileName wraps that into
            // ArgumentException.
            return DateTime.ParseExact(dateTimeString, DateTimeFormatString, CultureInfo.InvariantCulture);
        }

        /// <summary>Creates a compliant file name</summary>
        /// <param name="classifier">Type of image data</param>
        /// <param name="timestamp">Time the image was captured</param>
        /// <returns>Filename constructed </returns>
        public static string CreateFileName(StoredImageFormat classifier, DateTime timestamp)
        {
            string baseFileName = GetBaseFileName(classifier);
            string timestampString = ConvertDateTimeToFileNamePart(timestamp);
            string fileExtension = GetFileExt(classifier);

            // For example, a boot block captured 2 March at 14:05:09 becomes
            // BIOSImageCapture03022024_140509.rcv, and a live copy adds BVS before the timestamp
            // with extension bv.
            return $"{baseFileName}{timestampString}.{fileExtension}";
        }

        /// <summary>Breaks apart the file name into component parts</summary>
        /// <param name="fileName">Filename</param>
        /// <returns>Tuple of the image type and capture time</returns>
        public static Tuple<StoredImageFormat, DateTime> DestructureFileName(string fileName)
        {
            try
            {
                // Prefix check is ordinal and case-sensitive; names not starting with the base
                // name fall to the final throw.
                if (fileName.StartsWith(ImageCaptureFileBaseName))
                {
                    Tuple<string, StoredImageFormat> extnResult = ExtractFileExtension(fileName);
                    string nameSansExtn = extnResult.Item1;
                    // Timestamp is always the last 15 characters before the extension, so the tag
                    // length is inferred from what is left.
                    string timestampString = nameSansExtn.Substring(nameSansExtn.Length - DateTimeFileNameLength);
                    // A name shorter than base plus timestamp makes the length negative, and
                    // Substring throws ArgumentOutOfRangeException, which is rewrapped below.
                    string imageType = nameSansExtn.Substring(ImageCaptureFileBaseName.Length, nameSansExtn.Length - ImageCaptureFileBaseName.Length - DateTimeFileNameLength);
                    DateTime timestamp = ConvertFileNamePartToDateTime(timestampString);

                    // The tag must match the extension's type; a .bv file without the BVS tag or a
                    // .rcv file with one is rejected.
                    switch (extnResult.Item2)
                    {
                        case StoredImageFormat.BootBlock:
                            if (imageType == BootBlockImageTypeName)
                            {
                                return new Tuple<StoredImageFormat, DateTime>(extnResult.Item2, timestamp);
                            }
                            break;

                        case StoredImageFormat.MemoryCopy:
                            if (imageType == LiveImageTypeName)
                            {
                                return new Tuple<StoredImageFormat, DateTime>(extnResult.Item2, timestamp);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exact type check: a plain ArgumentException passes through unchanged, but
                // subclasses such as ArgumentOutOfRangeException and other errors are wrapped as
                // "Invalid filename".
                if (e.GetType() == typeof(ArgumentException))
                {
                    throw;
                }
                else
                {
                    // A null fileName gives a NullReferenceException at StartsWith, which is also
                    // reported here as ArgumentException.
                    throw new ArgumentException("Invalid filename", nameof(fileName), e);
                }
            }

            throw new ArgumentException("Invalid filename", nameof(fileName));
        }
    }
}
