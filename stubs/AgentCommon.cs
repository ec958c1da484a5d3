// Stand-in for the agent's common library: the hash types that the plug-in's events name.
using System.Collections.Generic;

namespace Torritix.TrustedDevice.Agent.Common.Events
{
    /// <summary>Hash algorithms; int-based, so the type takes four bytes in an event record.</summary>
    public enum HashEnum
    {
        HashTypeSha256 = 1,
    }
}

namespace Torritix.TrustedDevice.Agent.Common.Interfaces
{
    using Torritix.TrustedDevice.Agent.Common.Events;

    /// <summary>A hash value and its algorithm.</summary>
    public interface IHashData
    {
        IReadOnlyList<byte>? Hash { get; }

        HashEnum HashType { get; }
    }
}
