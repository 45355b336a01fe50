using System;

namespace LUX.Core.Auth
{
    /// <summary>
    /// The user has no valid session (never signed in, or the refresh failed) and must sign in again.
    /// </summary>
    public sealed class AuthenticationRequiredException : Exception
    {
        /// <summary>
        /// Default message for callers that only need to know a new sign-in is required.
        /// </summary>
        public AuthenticationRequiredException()
            : base("Sign in required.")
        {
        }

        public AuthenticationRequiredException(string message)
            : base(message)
        {
        }
    }
}
