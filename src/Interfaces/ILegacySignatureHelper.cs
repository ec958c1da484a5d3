using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces
{
    /// <summary>
    /// Interface for signature tool
    /// </summary>
    public interface ILegacySignatureHelper
    {
        /// <summary>
        /// Reference to the signature creator
        /// </summary>
        IImageSignatureCreator SignatureCreator { get; }

        /// <summary>
        /// Reference to the signature validator
        /// </summary>
        IImageSignatureValidator SignatureValidator { get; }
    }
}
