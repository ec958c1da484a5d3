// The agent's part: opens the plug-in's secure store through its factory, adds images to it and
// exports them. Usage: Example.exe STORE_FOLDER EXPORT_FOLDER IMAGE...
using System;
using System.IO;
using System.Text;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events;
using Torritix.TrustedDevice.Agent.Plugin.ImageStore.Interfaces;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.Stubs;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 on a usage error and 0 otherwise; nothing is caught, so an exception such as a
        /// missing image file at File.OpenRead ends the process.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe STORE_FOLDER EXPORT_FOLDER IMAGE...");
                return 2;
            }

            string storeFolder = args[0];
            string exportFolder = args[1];
            // ACLs cannot be applied off Windows, so the folders are made here rather than by the store.
            Directory.CreateDirectory(storeFolder);
            Directory.CreateDirectory(exportFolder);

            // The archive file sits in the store folder. The GUID string is the provider that the
            // log matches against each record type's attributes on both Post and Fetch, so it must
            // stay the same between runs or earlier records cannot be read back.
            var eventLog = new SecureEventLog(Path.Combine(storeFolder, "ImageStore.sel"), "{2F745901-11C2-4932-8C38-CAAFA59CF62A}");
            // Validation recomputes the HMAC under this key, so it must be the same key that
            // signed any legacy hash files already in the store folder.
            var signer = new HmacImageSigner(Encoding.UTF8.GetBytes("example signing key"));
            // This overload also takes a legacy signature helper: on the first open it imports the
            // legacy images in the same folder and then marks the migration done.
            var store = new ImageStoreFactory().GetSecureImageStore(storeFolder, eventLog, "ImageStore", new SignatureHelper(signer), new StandardErrorLogHelper());

            // Arguments from index 2 on are image files; with exactly two arguments nothing is
            // added, but the listing and export still run.
            for (int i = 2; i < args.Length; i++)
            {
                using (FileStream image = File.OpenRead(args[i]))
                {
                    var added = store.AddImageToStore(image, StoredImageFormat.BootBlock);
                    // BitConverter.ToString gives dash-separated hex pairs, so bytes 0x1A 0x2B
                    // print as "1A-2B" and then as "1A2B". The :u format writes the time as
                    // yyyy-MM-dd HH:mm:ssZ without converting it.
                    Console.WriteLine($"{args[i]}: new {added.Item1}, path {added.Item2}, captured {added.Item3:u}, SHA-256 {BitConverter.ToString(added.Item4).Replace("-", "")}");
                }
            }

            foreach (IImageMetadata image in store.GetStoredImages())
            {
                Console.WriteLine($"stored: {image.ImagePath} captured {image.ImageCaptureTime:u}");
            }

            foreach (string exported in store.ExportAllStoredImages(exportFolder))
            {
                Console.WriteLine($"exported: {exported}");
            }

            Console.WriteLine($"most recent: {store.ExportMostRecentImage(exportFolder)}");
            return 0;
        }

        /// <summary>
        /// One HmacImageSigner serves as both creator and validator, so signatures it makes always
        /// validate under the same key.
        /// </summary>
        private class SignatureHelper : ILegacySignatureHelper
        {
            public SignatureHelper(HmacImageSigner signer)
            {
                SignatureCreator = signer;
                SignatureValidator = signer;
            }

            public IImageSignatureCreator SignatureCreator { get; }

            public IImageSignatureValidator SignatureValidator { get; }
        }
    }
}
