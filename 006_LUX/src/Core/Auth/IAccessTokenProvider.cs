using System.Threading;
using System.Threading.Tasks;

namespace LUX.Core.Auth
{
    /// <summary>
    /// Supplies the bearer token for LUX API requests.
    /// </summary>
    public interface IAccessTokenProvider
    {
        /// <summary>
        /// Returns a valid access token, refreshing it when it is about to expire.
        /// Throws <see cref="AuthenticationRequiredException"/> when the user must sign in.
        /// </summary>
        Task<string> GetAccessTokenAsync(CancellationToken ct);

        /// <summary>
        /// Called after the server rejected <paramref name="rejectedToken"/>: refreshes even if the
        /// cached token looks valid, unless another caller already replaced it.
        /// Throws <see cref="AuthenticationRequiredException"/> when no refresh is possible.
        /// </summary>
        Task<string> ForceRefreshAccessTokenAsync(string rejectedToken, CancellationToken ct);
    }
}
