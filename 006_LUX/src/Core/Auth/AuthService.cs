using System;
using System.Threading;
using System.Threading.Tasks;
using LUX.Utils;

namespace LUX.Core.Auth
{
    /// <summary>
    /// Holds the Auth0 session of the add-in and hands out access tokens for the LUX API.
    /// Thread-safe: obstruction requests ask for tokens in parallel.
    /// </summary>
    public sealed class AuthService : IAccessTokenProvider
    {
        // A token this close to its expiry is refreshed before use.
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Lazy uses ExecutionAndPublication by default, so parallel first accesses still create
        /// exactly one instance.
        /// </summary>
        private static readonly Lazy<AuthService> _instance = new Lazy<AuthService>(() => new AuthService());

        public static AuthService Instance => _instance.Value;

        /// <summary>
        /// A SemaphoreSlim rather than lock because the refresh awaits inside the critical section.
        /// It serializes refreshes so one expiry spends the refresh token once.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);
        private volatile Auth0Client? _client;
        /// <summary>
        /// Volatile so the lock-free fast path sees the latest session. The session is replaced as
        /// a whole and never mutated.
        /// </summary>
        private volatile TokenResponse? _tokens;

        public event EventHandler? StateChanged;

        private AuthService()
        {
        }

        /// <summary>
        /// Test seam: a service whose Auth0Client talks to an injected message handler.
        /// </summary>
        internal AuthService(Auth0Client client)
        {
            _client = client;
        }

        public bool IsSignedIn => _tokens != null;

        /// <summary>
        /// Loads auth0.config.json and creates the Auth0 client. Without a valid config the
        /// add-in stays signed out.
        /// </summary>
        public Task InitializeAsync()
        {
            try
            {
                _client = new Auth0Client(Auth0Config.Load());
                SimpleLogger.Info("[AuthService] Auth0 configuration loaded.");
            }
            catch (Exception ex)
            {
                SimpleLogger.Error("[AuthService] Sign-in unavailable: " + ex.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the Auth0 authorization code flow (PKCE, loopback redirect).
        /// Returns false when sign-in failed or was cancelled.
        /// </summary>
        public async Task<bool> SignInAsync(CancellationToken ct)
        {
            var client = _client;
            if (client == null)
            {
                SimpleLogger.Error("[AuthService] Sign-in unavailable: auth0.config.json is missing or invalid.");
                return false;
            }

            var authorization = await client.BeginAuthorizationAsync(ct).ConfigureAwait(false);
            if (authorization == null) return false;

            var tokens = await client.ExchangeCodeAsync(
                authorization.Code, authorization.RedirectUri, authorization.CodeVerifier, ct).ConfigureAwait(false);
            if (tokens == null) return false;

            // Written without the lock. A refresh already in flight detects the change through its
            // CompareExchange and yields to this session.
            _tokens = tokens;
            SimpleLogger.Info("[AuthService] Signed in.");
            // After the ConfigureAwait(false) awaits, handlers may run on a pool thread rather
            // than the caller's.
            StateChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void SignOut()
        {
            _tokens = null;
            SimpleLogger.Info("[AuthService] Signed out.");
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task<string> GetAccessTokenAsync(CancellationToken ct)
        {
            var tokens = _tokens;
            // Example: ExpiresAt 12:00:00 means the cached token is served until 11:59:00 and
            // refreshed after that.
            if (tokens != null && tokens.ExpiresAt - ExpiryMargin > DateTimeOffset.UtcNow)
            {
                return tokens.AccessToken;
            }

            // Acquired before the try, so a cancelled wait throws without reaching the finally and
            // never releases a slot it does not hold.
            await _refreshLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Another caller may have refreshed while this one waited.
                tokens = _tokens;
                if (tokens != null && tokens.ExpiresAt - ExpiryMargin > DateTimeOffset.UtcNow)
                {
                    return tokens.AccessToken;
                }

                return await RefreshAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                _refreshLock.Release();
            }
        }

        public async Task<string> ForceRefreshAccessTokenAsync(string rejectedToken, CancellationToken ct)
        {
            await _refreshLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var tokens = _tokens;
                // If a parallel caller already replaced the rejected token, reuse its result
                // instead of refreshing again.
                if (tokens != null && tokens.AccessToken != rejectedToken)
                {
                    return tokens.AccessToken;
                }

                return await RefreshAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                _refreshLock.Release();
            }
        }

        // Caller holds _refreshLock.
        private async Task<string> RefreshAsync(CancellationToken ct)
        {
            var tokens = _tokens;
            var client = _client;
            if (tokens == null || client == null || string.IsNullOrEmpty(tokens.RefreshToken))
            {
                throw new AuthenticationRequiredException();
            }

            var refreshed = await client.RefreshAsync(tokens.RefreshToken, ct).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();

            if (refreshed == null)
            {
                SimpleLogger.Error("[AuthService] Token refresh failed. Please sign in again.");
                // Sign out only if the session is still the one this refresh started from. A
                // sign-in during the await must not be wiped.
                if (_tokens == tokens) SignOut();
                throw new AuthenticationRequiredException();
            }

            // Auth0 only returns a new refresh token when rotation is on; keep the old one otherwise.
            var session = refreshed with { RefreshToken = refreshed.RefreshToken ?? tokens.RefreshToken };
            // A sign-out or a new sign-in while the refresh was awaited wins over it.
            if (Interlocked.CompareExchange(ref _tokens, session, tokens) != tokens)
            {
                // Another writer won. Return its token, or throw if that writer was a sign-out.
                return _tokens?.AccessToken ?? throw new AuthenticationRequiredException();
            }
            return session.AccessToken;
        }
    }
}
