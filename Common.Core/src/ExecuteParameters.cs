/*
 * Options for a server call: anonymous access, a custom address, a cancellation token and a
 * connection attempt count that defaults to three.
 */
using System.Threading;

namespace Common.Core
{
    public class ExecuteParameters
    {
        public ExecuteParameters()
        {
            TryConnectCount = 3;
        }

        public bool IsAnonymous { get; set; }
        public string CustomUrl { get; set; }
        public int TryConnectCount { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}
