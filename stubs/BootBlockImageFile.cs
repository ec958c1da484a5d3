// Stand-in for a boot block captured from the device: the image is a file given at construction.
using System.IO;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Stubs
{
    public class BootBlockImageFile : IBootBlockImageFile
    {
        private readonly string SourcePath;

        public BootBlockImageFile(string sourcePath)
        {
            SourcePath = sourcePath;
        }

        public void CopyTo(string path) => File.Copy(SourcePath, path, true);
    }
}
