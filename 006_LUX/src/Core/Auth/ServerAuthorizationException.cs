using System;

namespace LUX.Core.Auth
{
    /// <summary>
    /// The server still denied access after a forced token refresh (e.g. expired or invalid licence).
    /// </summary>
    public sealed class ServerAuthorizationException : Exception
    {
        /// <summary>
        /// The batch loop appends this message to its abort log line.
        /// </summary>
        public ServerAuthorizationException(string message)
            : base(message)
        {
        }
    }
}
