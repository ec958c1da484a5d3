// Stand-in for the agent's common library: plug-in base, default security, log and device interfaces.
using System;
using System.Security.AccessControl;

namespace Torritix.TrustedDevice.Common
{
    /// <summary>Base of every plug-in the agent loads.</summary>
    public interface ITrustedDevicePluginBase
    {
    }

    /// <summary>Stand-in for the agent's default security descriptors: empty ones.</summary>
    public static class DefaultSecurity
    {
        public static FileSecurity GetDefaultFileSecurity() => new FileSecurity();

        public static DirectorySecurity GetDefaultDirectoryFileSecurity() => new DirectorySecurity();
    }
}

namespace Torritix.TrustedDevice.Common.Interfaces
{
    /// <summary>The agent's log.</summary>
    public interface ILogHelper
    {
        void LogDebug(string message);

        void LogError(string message);

        void LogException(string message, Exception exception);
    }

    /// <summary>A boot block image captured from the device.</summary>
    public interface IBootBlockImageFile
    {
        /// <summary>Writes the image to <paramref name="path"/>.</summary>
        void CopyTo(string path);
    }

    /// <summary>Signs image hashes.</summary>
    public interface IImageSignatureCreator
    {
        byte[] CreateSignature(byte[] hash);
    }

    /// <summary>Checks image hash signatures.</summary>
    public interface IImageSignatureValidator
    {
        bool ValidateSignature(byte[] hash, byte[] signature);
    }
}
