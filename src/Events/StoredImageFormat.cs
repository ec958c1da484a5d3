/*
 * Names the two stored image kinds; zero, the default, matches neither.
 */
namespace Torritix.TrustedDevice.Agent.Plugin.ImageStore.Events
{
    public enum StoredImageFormat
    {
        BootBlock = 1,
        MemoryCopy = 2,
    }
}
