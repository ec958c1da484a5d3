using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Plugin.ImageStore;
using Torritix.TrustedDevice.Sel.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces
{
	/// <summary>
	/// Interface for image store factory implementation
	/// </summary>
	public interface IImageStoreFactory : ITrustedDevicePluginBase
    {
		/// <summary>
		/// Gets the image store used for storing boot block communication
		/// </summary>
		/// <param name="storeLocation">Directory where the image store resides</param>
		/// <param name="legacySignatureHelper">Helper class that handles legacy verification and signature creations</param>
		/// <param name="logHelper">Trusted Device Log</param>
		/// <returns>The image store at the given location</returns>
		IImageStore GetImageStore(string storeLocation, ILegacySignatureHelper legacySignatureHelper, ILogHelper logHelper);

        /// <summary>
        /// Get secure image store that verifies sha256 hash of files
        /// </summary>
        /// <param name="storeLocation">Directory where the image store resides</param>
        /// <param name="eventQueue">The archive holding image store events</param>
        /// <param name="providername">The plugin's event source name</param>
        /// <param name="logHelper">Trusted Device Log</param>
        /// <returns>The secure image store at the given location</returns>
        IImageStore GetSecureImageStore(string storeLocation, IEventQueue eventQueue, string providername, ILogHelper logHelper);

        /// <summary>
        /// Get secure image store that supports importing legacy images
        /// </summary>
        /// <param name="storeLocation">Directory where the image store resides</param>
        /// <param name="eventQueue">The archive holding image store events</param>
        /// <param name="providername">The plugin's event source name</param>
        /// <param name="legacySignatureHelper">Helper class that handles legacy verification and signature creations</param>
        /// <param name="logHelper">Trusted Device Log</param>
        /// <returns>The secure image store at the given location</returns>
        IImageStore GetSecureImageStore(string storeLocation, IEventQueue eventQueue, string providername, ILegacySignatureHelper legacySignatureHelper, ILogHelper logHelper);
    }
}
