using Torritix.TrustedDevice.Common.Interfaces;
using System.Collections.Generic;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces
{
    /// <summary>
    /// Interface for importing images into image store
    /// </summary>
    public interface IImageStoreImporter
    {
        /// <summary>
        /// Imports the provided images
        /// </summary>
        /// <param name="images">images to import</param>
        void Import(IEnumerable<IImageMetadata> images);

        /// <summary>
        /// Returns true if migration has completed, false otherwise
        /// </summary>
        bool MigrationCompleted();

        /// <summary>
        /// Marks migration as completed.
        /// </summary>
        void MarkMigrationComplete();
    }
}
