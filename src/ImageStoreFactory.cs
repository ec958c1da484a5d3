using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Plugin.ImageStore;
using Torritix.TrustedDevice.Sel.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore
{
    /// <summary>
    /// The plug-in's entry point: the agent opens its image stores here
    /// </summary>
    public class ImageStoreFactory : IImageStoreFactory
    {
        /// <inheritdoc/>
        public IImageStore GetImageStore(string storeLocation, ILegacySignatureHelper legacySignatureHelper, ILogHelper logHelper)
        {
            return new LegacyImageStore(storeLocation, legacySignatureHelper, logHelper);
        }

        /// <inheritdoc/>
        public IImageStore GetSecureImageStore(string storeLocation, IEventQueue eventQueue, string providername, ILogHelper logHelper)
        {
            return new SecureImageStore(storeLocation, eventQueue, providername, logHelper);
        }

        /// <summary>
        /// Opens the secure store and, the first time, imports the legacy store's images at the
        /// same location into it
        /// </summary>
        /// <inheritdoc cref="IImageStoreFactory.GetSecureImageStore(string, IEventQueue, string, ILegacySignatureHelper, ILogHelper)"/>
        public IImageStore GetSecureImageStore(string storeLocation, IEventQueue eventQueue, string providername, ILegacySignatureHelper legacySignatureHelper, ILogHelper logHelper)
        {
            var store = new SecureImageStore(storeLocation, eventQueue, providername, logHelper);
            if (!store.MigrationCompleted())
            {
                store.Import(GetImageStore(storeLocation, legacySignatureHelper, logHelper).GetStoredImages());
                store.MarkMigrationComplete();
            }

            return store;
        }
    }
}
