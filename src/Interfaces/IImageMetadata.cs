using Torritix.TrustedDevice.Agent.Common.Events;
using System;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces
{
    /// <summary>
    /// Describes one stored image: its capture time, location, hashes and export.
    /// </summary>
    public interface IImageMetadata
    {
        /// <summary>The time the image was captured</summary>
        DateTime ImageCaptureTime { get; }

        /// <summary>Path to the available image</summary>
        string ImagePath { get; }

        /// <summary>Copies image to the path specified and returns the resulting location path. </summary>
        /// <param name="outputPath">The path for the export location</param>
        string Export(string outputPath);

        /// <summary>Retrieve a hash of the image using the specified algorithm</summary>
        /// <param name="hash">Hash algorithm to compute</param>
        /// <returns>Hash value</returns>
        byte[] GetHash(HashEnum hash);

        /// <summary>Gets the preferred hash algorithm used to generate the image export</summary>
        /// <returns>Preferred hash algorithm or null</returns>
        HashEnum? GetPreferredHashType();

		/// <summary>Gets the image file name</summary>
		/// <returns>Image file name of export file</returns>
		string GetFileName();
    }
}
