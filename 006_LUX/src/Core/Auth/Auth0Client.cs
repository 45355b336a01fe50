/*
 * Runs an OAuth authorization-code login with PKCE against Auth0 and turns an authorization code
 * or a refresh token into a token record. BeginAuthorizationAsync opens the authorize URL in a
 * browser, waits on a loopback listener, and returns the code with the redirect URI and verifier
 * it was issued against. ExchangeCodeAsync must then be given those same three values.
 * ExchangeCodeAsync and RefreshAsync only build form bodies and share PostTokenAsync, which
 * reports every failure as null instead of throwing.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LUX.Utils;

namespace LUX.Core.Auth
{
    public sealed class Auth0Client
    {
        private readonly HttpClient _http;
        private readonly Auth0Config _config;
        private readonly Action<string> _browserLauncher;

        private static void DefaultBrowserLaunch(string url)
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }

        public Auth0Client(Auth0Config config, HttpMessageHandler handler = null, Action<string> browserLauncher = null)
        {
            _config = config;
            // Both branches set a 30-second timeout. A supplied handler replaces the default
            // transport. When the timeout fires, the request ends in a TaskCanceledException,
            // which PostTokenAsync handles.
            _http = handler != null
                ? new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) }
                : new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            // With no launcher given, the URL is passed to the operating system's shell, so the
            // default browser opens it.
            _browserLauncher = browserLauncher ?? DefaultBrowserLaunch;
        }

        /// <summary>
        /// Starts the loopback listener, opens the browser, and waits for the redirect.
        /// Returns an AuthorizationResult containing the authorization code.
        /// </summary>
        public async Task<AuthorizationResult> BeginAuthorizationAsync(CancellationToken ct)
        {
            var pkce = PkceChallenge.Generate();
            // Format "N" gives 32 hex digits with no hyphens. The same value is sent in the URL
            // and handed to the listener when waiting for the callback.
            var state = Guid.NewGuid().ToString("N");
            
            // The listener supplies the redirect URI. It is disposed when this method returns, on
            // every path, including the early null returns.
            using var listener = new LoopbackListener();
            var authorizeUrl =
                $"{_config.AuthorizeEndpoint}?response_type=code" +
                $"&client_id={Uri.EscapeDataString(_config.ClientId)}" +
                $"&redirect_uri={Uri.EscapeDataString(listener.RedirectUri)}" +
                $"&scope={Uri.EscapeDataString(_config.Scopes)}" +
                $"&audience={Uri.EscapeDataString(_config.Audience)}" +
                $"&code_challenge={Uri.EscapeDataString(pkce.Challenge)}&code_challenge_method=S256" +
                $"&state={Uri.EscapeDataString(state)}";

            SimpleLogger.Info("[Auth0Client] Opening browser for login...");
            try
            {
                _browserLauncher(authorizeUrl);
            }
            catch (Exception ex)
            {
                SimpleLogger.Error("[Auth0Client] Failed to open browser: " + ex.Message);
                // A launch failure is logged and returned as null, the same result as a null
                // callback, so callers cannot tell the two cases apart.
                return null;
            }

            var callback = await listener.WaitForCallbackAsync(state, ct).ConfigureAwait(false);
            if (callback == null) return null;

            // The redirect URI and verifier go out with the code because the token request must
            // repeat the same redirect_uri and present the verifier that matches the S256
            // challenge sent above.
            return new AuthorizationResult(callback.Code, listener.RedirectUri, pkce.Verifier);
        }

        /// <summary>
        /// Exchanges an authorization code for tokens.
        /// </summary>
        public async Task<TokenResponse> ExchangeCodeAsync(string code, string redirectUri, string codeVerifier, CancellationToken ct)
        {
            var form = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["client_id"] = _config.ClientId,
                ["code"] = code,
                ["redirect_uri"] = redirectUri,
                ["code_verifier"] = codeVerifier
            });

            return await PostTokenAsync(form, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Exchanges a refresh token for a new access token.
        /// </summary>
        public async Task<TokenResponse> RefreshAsync(string refreshToken, CancellationToken ct)
        {
            var form = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = _config.ClientId,
                ["refresh_token"] = refreshToken
            });

            return await PostTokenAsync(form, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null on a non-success status (logging the response body), on a response without
        /// access_token, on timeout or cancellation, and on any other exception, including
        /// malformed JSON.
        /// </summary>
        private async Task<TokenResponse> PostTokenAsync(FormUrlEncodedContent body, CancellationToken ct)
        {
            try
            {
                var content = await _http.PostAsync(_config.TokenEndpoint, body, ct).ConfigureAwait(false);
                var responseBody = await content.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

                if (!content.IsSuccessStatusCode)
                {
                    SimpleLogger.Error($"[Auth0Client] Token request failed: HTTP {(int)content.StatusCode} — {responseBody}");
                    return null;
                }

                using var doc = JsonDocument.Parse(responseBody);
                var root = doc.RootElement;

                // A missing property gives null or the default. A property of the wrong JSON type
                // makes GetString or GetInt32 throw, and the general catch turns that into null.
                string getStr(string n) => root.TryGetProperty(n, out var val) ? val.GetString() : null;
                int getInt(string n, int def) => root.TryGetProperty(n, out var val) ? val.GetInt32() : def;

                var accessToken = getStr("access_token");
                var refreshToken = getStr("refresh_token");
                var idToken = getStr("id_token");
                // Without expires_in, the token is taken to last 3600 seconds. For example, a
                // response with 86400 gives an ExpiresAt one day after the response is parsed on
                // the local UTC clock.
                var expiresIn = getInt("expires_in", 3600);

                if (string.IsNullOrEmpty(accessToken))
                {
                    SimpleLogger.Error("[Auth0Client] Token response missing access_token.");
                    return null;
                }

                return new TokenResponse(
                    accessToken,
                    refreshToken,
                    idToken,
                    DateTimeOffset.UtcNow.AddSeconds(expiresIn)
                );
            }
            catch (TaskCanceledException)
            {
                // TaskCanceledException covers both the 30-second HttpClient timeout and
                // cancellation through ct, which is why the message names both.
                SimpleLogger.Error("[Auth0Client] Token request timed out or was cancelled.");
                return null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error("[Auth0Client] Unexpected error during token request: " + ex.Message);
                return null;
            }
        }
    }

    public sealed record AuthorizationResult(string Code, string RedirectUri, string CodeVerifier);

    public sealed record TokenResponse(
        string AccessToken,
        string RefreshToken,
        string IdToken,
        DateTimeOffset ExpiresAt
    );
}
