/*
 * Test fixture that gives each test a private temporary folder holding a store folder, an export
 * folder and an event archive file, and builds stores and event logs over them. Disposing it
 * deletes the whole folder tree.
 */
using System;
using System.IO;
using System.Text;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Stubs;

namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Tests
{
    /// <summary>A temp folder with a store folder in it and the stub event log on an archive file beside it.</summary>
    public sealed class TempStore : IDisposable
    {
        public const string Provider = "{2F745901-11C2-4932-8C38-CAAFA59CF62A}";

        /// <summary>
        /// A random name per instance keeps separate fixtures from sharing files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TempStore()
        {
            Directory.CreateDirectory(StoreFolder);
            Directory.CreateDirectory(ExportFolder);
        }

        public string StoreFolder => Path.Combine(Root, "store");

        public string ExportFolder => Path.Combine(Root, "export");

        /// <summary>
        /// Each call opens a new log over the same archive file, so a later store reads records
        /// that an earlier one wrote.
        /// </summary>
        public SecureEventLog NewEventLog() => new SecureEventLog(Path.Combine(Root, "events.sel"), Provider);

        public SecureImageStore NewStore() => new SecureImageStore(StoreFolder, NewEventLog(), "ImageStore", new StandardErrorLogHelper());

        public void Dispose() => Directory.Delete(Root, true);
    }

    public sealed class SignatureHelper : ILegacySignatureHelper
    {
        /// <summary>
        /// One signer serves as both creator and validator, so signatures it makes check out
        /// against itself.
        /// </summary>
        private readonly HmacImageSigner Signer = new HmacImageSigner(Encoding.UTF8.GetBytes("test key"));

        public IImageSignatureCreator SignatureCreator => Signer;

        public IImageSignatureValidator SignatureValidator => Signer;
    }
}
