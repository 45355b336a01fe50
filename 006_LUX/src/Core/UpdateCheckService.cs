/*
 * Compares the running assembly's version against a remote JSON manifest. CheckAsync downloads the
 * manifest over one shared HttpClient and parses its Latest and MinSupported strings with
 * TryParseVersion. It compares them to InstalledVersion through Compare, stores the outcome in
 * LatestResult and raises StatusChanged. Network, timeout and JSON errors are logged and return
 * null, leaving any earlier LatestResult in place. UpdateCheckResult is an immutable snapshot of
 * one check.
 */
using LUX.Models;
using LUX.Utils;
using System;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LUX.Core
{
    /// <summary>
    /// Result of comparing the installed version against the remote manifest.
    /// </summary>
    public sealed class UpdateCheckResult
    {
        public UpdateCheckResult(Version installedVersion, UpdateManifest manifest, bool isUpdateAvailable, bool isBelowMinSupported)
        {
            InstalledVersion = installedVersion;
            Manifest = manifest;
            IsUpdateAvailable = isUpdateAvailable;
            IsBelowMinSupported = isBelowMinSupported;
        }

        public Version InstalledVersion { get; }
        public UpdateManifest Manifest { get; }
        public bool IsUpdateAvailable { get; }
        public bool IsBelowMinSupported { get; }
    }

    /// <summary>
    /// Singleton that fetches version.json from the public manifest repo and
    /// exposes the latest result for the lifetime of the session.
    /// </summary>
    public sealed class UpdateCheckService
    {
        public static UpdateCheckService Instance { get; } = new UpdateCheckService();

        /// <summary>
        /// One static client serves every check, and the 10-second timeout applies to each request.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        private UpdateCheckService() { }

        /// <summary>
        /// Null until the first successful check. It is not cleared when a later check fails.
        /// </summary>
        public UpdateCheckResult LatestResult { get; private set; }

        /// <summary>Raised when a new check completes (non-null result).</summary>
        public event EventHandler<UpdateCheckResult> StatusChanged;

        public static Version InstalledVersion =>
            Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);

        /// <summary>
        /// Fetches the manifest, compares versions, raises StatusChanged, and returns
        /// the result. Returns null on any recoverable error so callers can degrade gracefully.
        /// </summary>
        public async Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var manifest = JsonSerializer.Deserialize<UpdateManifest>(
                    await _http.GetStringAsync(Constants.UpdateManifestUrl, cancellationToken).ConfigureAwait(false));

                if (manifest == null)
                {
                    SimpleLogger.Warn("[UpdateCheck] Manifest deserialized to null; skipping.");
                    return null;
                }

                var installed = InstalledVersion;

                bool updateAvailable = TryParseVersion(manifest.Latest, out var latest)
                                       && Compare(installed, latest) < 0;
                bool belowMin = TryParseVersion(manifest.MinSupported, out var minSupported)
                                && Compare(installed, minSupported) < 0;

                var result = new UpdateCheckResult(installed, manifest, updateAvailable, belowMin);
                // Assigned before the event fires, so handlers reading LatestResult see this
                // result.
                LatestResult = result;

                SimpleLogger.Info($"[UpdateCheck] Installed: {installed}, latest: {manifest.Latest ?? "n/a"}, " +
                                  $"updateAvailable: {updateAvailable}, belowMinSupported: {belowMin}");

                // Because of ConfigureAwait(false), the event can be raised on a thread-pool
                // thread.
                StatusChanged?.Invoke(this, result);
                return result;
            }
            catch (HttpRequestException ex)
            {
                SimpleLogger.Warn($"[UpdateCheck] Manifest fetch failed: {ex.Message}");
            }
            catch (TaskCanceledException)
            {
                // Covers both caller cancellation through the token and the HttpClient timeout.
                SimpleLogger.Warn("[UpdateCheck] Manifest fetch cancelled or timed out after 10 s.");
            }
            catch (JsonException ex)
            {
                SimpleLogger.Warn($"[UpdateCheck] Manifest is not valid JSON: {ex.Message}");
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[UpdateCheck] Unexpected error: {ex.Message}");
                // Only unexpected exceptions are reported to Sentry. Expected network and JSON
                // failures are only logged.
                SentryService.Capture(ex);
            }
            return null;
        }

        // Strip pre-release / build metadata suffix, then parse.
        // "2.13.0-rc1" → parses "2.13.0"; "2.13.0+abc" → parses "2.13.0".
        internal static bool TryParseVersion(string raw, out Version version)
        {
            // Gives the out parameter a value for empty input. Version.TryParse below sets it to
            // null when parsing fails.
            version = new Version(0, 0, 0, 0);
            if (string.IsNullOrWhiteSpace(raw)) return false;
            int suffix = raw.IndexOfAny(new[] { '-', '+' });
            return Version.TryParse(suffix >= 0 ? raw[..suffix] : raw, out version);
        }

        // Normalise -1 (unset) segments to 0 so 2.13.0 compares equal to 2.13.0.0.
        internal static int Compare(Version a, Version b) => Normalize(a).CompareTo(Normalize(b));

        /// <summary>
        /// Version.CompareTo ranks an undefined (-1) component below 0, so both sides are rebuilt
        /// with four explicit components before comparing.
        /// </summary>
        private static Version Normalize(Version v) =>
            new Version(v.Major, v.Minor, v.Build < 0 ? 0 : v.Build, v.Revision < 0 ? 0 : v.Revision);
    }
}
