// Working replacement for the agent's log: each line goes to standard error.
using System;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Stubs
{
    public class StandardErrorLogHelper : ILogHelper
    {
        public void LogDebug(string message) => Console.Error.WriteLine($"DEBUG {message}");

        public void LogError(string message) => Console.Error.WriteLine($"ERROR {message}");

        public void LogException(string message, Exception exception) => Console.Error.WriteLine($"ERROR {message}: {exception}");
    }
}
