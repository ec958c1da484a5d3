using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torritix.TrustedDevice.Plugin.ImageStore
{
    /// <summary>
    /// Store of captured images; every operation may hit disk and raise IOException.
    /// </summary>
    public interface IImageStore
    {
        /// <summary>Adds image to the cache</summary>
        /// <param name="bootBlockFile">Boot block image file instance to store</param>
        /// <param name="format">Type of boot block image</param>
        /// <returns>
        /// Item1 true if the image is new, false if it was stored already; Item2 The image path; Item3 The capture time;
        /// Item4 The hash value; Item5 The hash with the boot block sub header excluded.
        /// If Item1 is false the other items are those of the image already stored.
        /// </returns>
        /// <exception cref="IOException">Storage device read/write error</exception>
        Tuple<bool,string,DateTime, byte[], byte[]> AddImageToStore( IBootBlockImageFile bootBlockFile, StoredImageFormat format );

        /// <summary>Adds image to the cache</summary>
        /// <param name="stream">Data stream containing the data</param>
        /// <param name="format">Type of boot block image</param>
        /// <returns>
        /// Item1 true if the image is new, false if it was stored already; Item2 The image path; Item3 The capture time;
        /// Item4 The hash value; Item5 The hash with the boot block sub header excluded.
        /// If Item1 is false the other items are those of the image already stored.
        /// </returns>
        /// <exception cref="IOException">Storage device read/write error</exception>
        Tuple<bool, string, DateTime, byte[], byte[]> AddImageToStore( Stream stream, StoredImageFormat format );

        /// <summary>Enumerates the image data objects for the cached images</summary>
        /// <returns>An enumerator that produce by <see cref="IImageMetadata" /> instances</returns>
        /// <exception cref="IOException">Storage device read/write error</exception>
        IEnumerable<IImageMetadata> GetStoredImages();

        /// <summary>Writes all the stored images to the specified directory and returns the file path where stored.</summary>
        /// <param name="exportCapturePath">Directory for export</param>
        /// <returns>The file paths for all the locations images where written to</returns>
        /// <exception cref="IOException">Storage device read/write error</exception>
        List<string> ExportAllStoredImages( string exportCapturePath );

        /// <summary>Writes the most recently stored image to the specified directory and returns the path to that image location.</summary>
        /// <param name="exportCapturePath">Directory for export</param>
        /// <returns>The file path result from the operation</returns>
        /// <exception cref="IOException">Storage device read/write error</exception>
        string ExportMostRecentImage( string exportCapturePath );
    }
}
