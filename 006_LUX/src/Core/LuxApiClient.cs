/*
 * Sends requests to the LUX inference server over HTTP and turns each reply into a model object,
 * raw bytes or null. The health check goes out without a token. Simulation, obstruction and encode
 * requests first serialize their payload once through PrepareMeshContent into a content factory.
 * They then go through SendAuthenticatedAsync, which attaches a bearer token and, when
 * IsTokenRejectionAsync classes a reply as a token rejection, refreshes the token and resends
 * once. Failed replies are logged by LogHttpError and reported as null, while the three
 * authenticated calls rethrow the two authorization exceptions to their caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using LUX.Core.Auth;
using LUX.Models.Api;
using LUX.Models.Api.Obstruction;
using LUX.Models.Api.Run;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// HTTP client for the LUX ASGI inference API.
    /// Handles all communication with the server: health checks, simulation runs, and obstruction requests.
    /// </summary>
    public class LuxApiClient
    {
        // Shared static HttpClient (Timeout set at construction).
        private static readonly HttpClient _sharedHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Either the static shared client or, when a handler is injected, a private client with
        /// the same 60-second timeout. A request that exceeds the timeout raises
        /// TaskCanceledException, which every public method catches.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Supplies bearer tokens and the forced refresh used by the single retry; the constructor
        /// rejects null, so it is always set.
        /// </summary>
        private readonly IAccessTokenProvider _auth;

        /// <summary>
        /// The parameterless constructor takes tokens from the AuthService singleton and sends
        /// through the shared static HttpClient.
        /// </summary>
        public LuxApiClient()
            : this(AuthService.Instance)
        {
        }

        /// <summary>
        /// Accepts any token provider and, optionally, an HttpMessageHandler. With a handler, a new
        /// HttpClient is built around it so requests from this instance go through that handler;
        /// without one, the static client is reused.
        /// </summary>
        internal LuxApiClient(IAccessTokenProvider auth, HttpMessageHandler? handler = null)
        {
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _httpClient = handler == null
                ? _sharedHttpClient
                : new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) };
        }

        /// <summary>
        /// Checks the API server status by pinging the /health endpoint.
        /// </summary>
        public async Task<ApiResponseStatus?> CheckServerStatusAsync(CancellationToken ct = default)
        {
            // Every failure path, from a non-success status to a network error, timeout or
            // unexpected exception, returns null, so null means the status could not be obtained.
            try
            {
                SentryService.Breadcrumb("API health check", "api");
                SimpleLogger.Info("[LuxApiClient] Checking API server status...");

                // Health check is public (no auth)
                var response = await _httpClient.GetAsync(Constants.ApiHealthCheckUrl, ct).ConfigureAwait(false);

                // The body of a failed reply is read only so LogHttpError can report it.
                if (!response.IsSuccessStatusCode)
                {
                    string errorBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    LogHttpError("ServerStatus", response, errorBody);

                    return null;
                }

                string jsonResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Deserialize returns null for a literal JSON null body, which is passed on
                // unchanged. Malformed JSON throws and lands in the generic catch below.
                var statusResult = JsonSerializer.Deserialize<ApiResponseStatus>(jsonResponse);

                if (statusResult != null)
                {
                    SimpleLogger.Info($"[LuxApiClient] Server status: {statusResult.Status}");
                    if (statusResult.Services != null)
                    {
                        // Per-service states are logged at debug level only; the overall status is
                        // logged at info level.
                        foreach (var kvp in statusResult.Services)
                        {
                            SimpleLogger.Debug($"[LuxApiClient]   Service '{kvp.Key}': {kvp.Value}");
                        }
                    }
                }

                return statusResult;
            }
            catch (HttpRequestException httpEx)
            {
                SimpleLogger.Error($"[LuxApiClient] Network error checking server status: {httpEx.Message}");
                return null;
            }
            catch (TaskCanceledException)
            {
                // Both the client timeout and cancellation through ct raise TaskCanceledException
                // and end here.
                SimpleLogger.Error("[LuxApiClient] Server status check timed out.");
                return null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[LuxApiClient] Unexpected error checking server status: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Runs a LUX A2 2.0 simulation by sending the payload to the /run endpoint.
        /// </summary>
        public async Task<ApiResponseRun?> RunSimulationAsync(ApiPayloadRun payload, CancellationToken ct = default)
        {
            try
            {
                // The endpoint is the configured base URL with "/run" appended.
                string url = Constants.ApiBaseUrl + "/run";
                SentryService.Breadcrumb("API simulation request sent", "api");
                SimpleLogger.Info($"[LuxApiClient] Sending simulation request to {url}...");

                // A null mesh is replaced by an empty list so the size log works and
                // PrepareMeshContent, which throws on a null mesh, still runs; the payload itself
                // is serialized as given.
                var mesh = payload.Mesh ?? new List<double[]>();
                // Passing false selects inline JSON: the whole payload, mesh included, is
                // serialized once here, and the factory yields fresh content per send.
                var contentFactory = PrepareMeshContent(payload, mesh, false, out double runPayloadMb, out string runTransport);
                // The triangle count assumes three vertices per triangle with integer division: 9
                // points log as 3 triangles, and 10 points also log as 3.
                int meshPoints = mesh.Count;
                SimpleLogger.Debug($"[LuxApiClient] Payload size: {runPayloadMb:F2} MB, Mesh: {meshPoints} points " +
                    $"({meshPoints / 3} triangles), transport: {runTransport}");

                // The lambda builds a new request on each call, because SendAuthenticatedAsync may
                // need a second request for its retry and a request message cannot be sent twice.
                using var response = await SendAuthenticatedAsync("Simulation", () =>
                {
                    var req = new HttpRequestMessage(HttpMethod.Post, url);
                    // Sets Connection: close, so this connection is ended after the reply and is
                    // not reused for later requests.
                    req.Headers.ConnectionClose = true;
                    req.Content = contentFactory();
                    return req;
                }, ct).ConfigureAwait(false);
                // The body is read before the status check so the same string serves both error
                // logging and deserialization.
                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // A 413 gets an extra size message first; the general error log below still
                    // runs.
                    if (response.StatusCode == System.Net.HttpStatusCode.RequestEntityTooLarge)
                    {
                        SimpleLogger.Error(
                            $"[LuxApiClient] Simulation rejected: HTTP 413 — " +
                            $"payload {runPayloadMb:F2} MB exceeds server limit (50 MB). " +
                            $"Enable obstruction bypass or reduce context mesh.");
                    }
                    LogHttpError("Simulation", response, responseContent);

                    return null;
                }

                // Invalid JSON throws JsonException, which is caught below. A reply with a success
                // status but IsSuccess false is still returned, so callers must check IsSuccess
                // themselves.
                var result = JsonSerializer.Deserialize<ApiResponseRun>(responseContent);

                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        SimpleLogger.Info($"[LuxApiClient] Simulation completed. Status: {result.Status}");
                        if (result.Result != null)
                        {
                            // The grid is logged as rows x columns, with the column count taken
                            // from the first row; an empty grid logs as 0x0.
                            SimpleLogger.Info($"[LuxApiClient] Result grid: {result.Result.Length}x{(result.Result.Length > 0 ? result.Result[0].Length : 0)}");
                        }
                    }
                    else
                    {
                        if (result.FormattedError != null)
                        {
                            SimpleLogger.Error($"[LuxApiClient] Simulation returned error: {result.FormattedError}");
                        }
                    }
                }

                return result;
            }
            catch (AuthenticationRequiredException)
            {
                // Rethrown ahead of the generic catch, which would otherwise turn sign-in and
                // server authorization failures into a null like any network error.
                throw;
            }
            catch (ServerAuthorizationException)
            {
                throw;
            }
            catch (HttpRequestException httpEx)
            {
                SimpleLogger.Error($"[LuxApiClient] Network error during simulation: {httpEx.Message}");
                // Adds the inner exception's type and message, and any HTTP status carried by the
                // exception, to the log.
                if (httpEx.InnerException != null)
                {
                    SimpleLogger.Error($"[LuxApiClient]   Inner: [{httpEx.InnerException.GetType().Name}] {httpEx.InnerException.Message}");
                }
                if (httpEx.StatusCode.HasValue)
                {
                    SimpleLogger.Error($"[LuxApiClient]   HTTP Status: {(int)httpEx.StatusCode.Value}");
                }

                return null;
            }
            catch (TaskCanceledException)
            {
                SimpleLogger.Error("[LuxApiClient] Simulation timed out after 60s.");
                return null;
            }
            catch (JsonException jsonEx)
            {
                SimpleLogger.Error($"[LuxApiClient] Failed to parse simulation response: {jsonEx.Message}");
                return null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[LuxApiClient] Unexpected error during simulation: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Computes horizon and zenith obstruction angles via the /obstruction_all endpoint.
        /// </summary>
        public async Task<ApiResponseObstructionV2?> GetObstructionAnglesV2Async(ApiPayloadObstructionV2 payload, CancellationToken ct = default)
        {
            try
            {
                string url = Constants.ApiBaseUrl + "/obstruction_all";
                SentryService.Breadcrumb("API obstruction request sent", "api");

                // The window count is used only for the log line; a null list counts as zero.
                int windowCount = payload.Windows?.Count ?? 0;
                var mesh = payload.Mesh ?? new List<double[]>();
                // The same inline-JSON transport as the simulation request, with a null mesh
                // replaced by an empty list.
                var contentFactory = PrepareMeshContent(payload, mesh, false, out double obstrPayloadMb, out string obstrTransport);
                SimpleLogger.Debug($"[LuxApiClient] Sending obstruction request to {url} with {windowCount} window(s), payload {obstrPayloadMb:F2} MB, transport: {obstrTransport}...");

                // Unlike the simulation request, this one keeps default connection handling; the
                // factory again supplies new content for each attempt.
                using var response = await SendAuthenticatedAsync("Obstruction", () =>
                    new HttpRequestMessage(HttpMethod.Post, url) { Content = contentFactory() },
                    ct).ConfigureAwait(false);
                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.RequestEntityTooLarge)
                    {
                        SimpleLogger.Error(
                            $"[LuxApiClient] Obstruction rejected: HTTP 413 — " +
                            $"payload {obstrPayloadMb:F2} MB exceeds server limit (50 MB). " +
                            $"Likely cause: oversized context mesh from detailed neighbor buildings.");
                    }
                    LogHttpError("Obstruction", response, responseContent);

                    return null;
                }

                // As with the simulation, a reply with IsSuccess false is returned rather than
                // turned into null.
                var result = JsonSerializer.Deserialize<ApiResponseObstructionV2>(responseContent);

                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        // A missing Horizon or Zenith collection counts as zero in the log.
                        int horizonCount = result.Horizon?.Count ?? 0;
                        int zenithCount = result.Zenith?.Count ?? 0;
                        SimpleLogger.Debug($"[LuxApiClient] Obstruction response: {horizonCount} window(s) with horizon, {zenithCount} with zenith");
                    }
                    else
                    {
                        if (result.FormattedError != null)
                        {
                            SimpleLogger.Error($"[LuxApiClient] Obstruction returned error: {result.FormattedError}");
                        }
                    }
                }

                return result;
            }
            catch (AuthenticationRequiredException)
            {
                throw;
            }
            catch (ServerAuthorizationException)
            {
                throw;
            }
            catch (HttpRequestException httpEx)
            {
                SimpleLogger.Error($"[LuxApiClient] Network error during obstruction request: {httpEx.Message}");
                return null;
            }
            catch (TaskCanceledException)
            {
                SimpleLogger.Error("[LuxApiClient] Obstruction timed out after 60s.");
                return null;
            }
            catch (JsonException jsonEx)
            {
                SimpleLogger.Error($"[LuxApiClient] Failed to parse obstruction response: {jsonEx.Message}");
                return null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[LuxApiClient] Unexpected error during obstruction request: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Divisor for converting bytes to megabytes; 1,572,864 bytes gives 1.50 MB.
        /// </summary>
        private const double BytesPerMegabyte = 1024d * 1024d;

        /// <summary>
        /// Compact output keeps the inline size estimate equal to the number of bytes actually
        /// sent.
        /// </summary>
        private static readonly JsonSerializerOptions CompactJsonOptions = new() { WriteIndented = false };

        /// <summary>
        /// Serializes a payload once into a reusable content factory.
        /// With useNpy, the 'mesh' member is removed from the JSON and sent as a raw float32
        /// .npy part; otherwise the whole payload is sent as inline JSON. The factory
        /// re-creates fresh content per call so SendAuthenticatedAsync can retry once without
        /// re-serializing.
        /// </summary>
        internal static Func<HttpContent> PrepareMeshContent(
            object payload,
            IReadOnlyList<double[]> mesh,
            bool useNpy,
            out double approxPayloadMb,
            out string transportLabel)
        {
            // Both arguments are required; the public callers substitute an empty list before
            // calling, so a null mesh reaches this method only from other code.
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }

            // The inline path returns early and never builds a JSON node or npy bytes.
            if (!useNpy)
            {
                // Serializing with payload.GetType() rather than the declared type object writes
                // every property of the concrete payload class.
                string inlineJson = JsonSerializer.Serialize(payload, payload.GetType(), CompactJsonOptions);
                // The size is the UTF-8 byte length of the exact string that is sent; a
                // 2,097,152-byte JSON reports 2.00 MB.
                approxPayloadMb = Encoding.UTF8.GetByteCount(inlineJson) / BytesPerMegabyte;
                transportLabel = "inline-json";
                // Each call wraps the same string in new StringContent, so serialization happens
                // once however many sends follow.
                return () => new StringContent(inlineJson, Encoding.UTF8, "application/json");
            }

            // The npy path needs a mutable JSON object to strip the mesh from. A payload that
            // serializes to null or to a non-object value throws here.
            var node = JsonSerializer.SerializeToNode(payload, payload.GetType(), CompactJsonOptions)?.AsObject()
                       ?? throw new InvalidOperationException("Payload did not serialize to a JSON object.");
            // Only the member keyed "mesh" is removed; a mesh written under any other name would
            // stay in the params JSON.
            node.Remove("mesh");
            string paramsJson = node.ToJsonString(CompactJsonOptions);
            // The vertex bytes are produced once and shared by every multipart body the factory
            // builds.
            byte[] npyBytes = NpyWriter.WriteVertices(mesh, true);
            // The estimate adds the params JSON and npy bytes but not the multipart boundaries and
            // part headers, so the real body is slightly larger.
            approxPayloadMb = (Encoding.UTF8.GetByteCount(paramsJson) + npyBytes.Length) / BytesPerMegabyte;
            transportLabel = $"npy-multipart ({mesh.Count} verts, f32)";

            return () =>
            {
                // Each multipart body has a "params" JSON part and a "mesh" file part named
                // mesh.npy, sent as application/octet-stream.
                var multipart = new MultipartFormDataContent
                {
                    { new StringContent(paramsJson, Encoding.UTF8, "application/json"), "params" },
                };
                var meshPart = new ByteArrayContent(npyBytes);
                meshPart.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(meshPart, "mesh", "mesh.npy");
                return multipart;
            };
        }

        /// <summary>
        /// Sends an authenticated request and, on a token rejection, forces one token refresh
        /// and retries once. The retry matters: after a server redeploy with a reset database,
        /// in-memory license state is wiped while the client's cached license is still valid, so
        /// EVERY request is rejected. A single retry self-heals that instead of failing hard
        /// until a server restart rebuilds the license cache from the database.
        /// </summary>
        private async Task<HttpResponseMessage> SendAuthenticatedAsync(
            string operation,
            Func<HttpRequestMessage> requestFactory,
            CancellationToken ct)
        {
            // Exceptions from the token provider are not caught here; they reach the catch blocks
            // of the calling public method.
            string token = await _auth.GetAccessTokenAsync(ct).ConfigureAwait(false);

            var firstRequest = requestFactory();
            firstRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // By default SendAsync buffers the response body, so IsTokenRejectionAsync can read it
            // and the caller can still read it afterwards.
            var response = await _httpClient.SendAsync(firstRequest, ct).ConfigureAwait(false);

            if (!await IsTokenRejectionAsync(response).ConfigureAwait(false))
            {
                return response;
            }

            SimpleLogger.Info(
                $"[LuxApiClient] {operation} got HTTP {(int)response.StatusCode} (token rejected). " +
                "Forcing token refresh and retrying once...");
            // The rejected response is disposed before retrying, because only the retry's response
            // is returned to the caller.
            response.Dispose();

            // The rejected token is handed to the provider along with the request for a refreshed
            // one.
            string refreshedToken = await _auth.ForceRefreshAccessTokenAsync(token, ct).ConfigureAwait(false);

            // A fresh request from the factory carries the refreshed token.
            var retryRequest = requestFactory();
            retryRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", refreshedToken);
            response = await _httpClient.SendAsync(retryRequest, ct).ConfigureAwait(false);

            // There is only one retry. A second rejection is turned into
            // ServerAuthorizationException, which the public methods rethrow.
            if (!await IsTokenRejectionAsync(response).ConfigureAwait(false))
            {
                return response;
            }

            // The status is captured before disposal so the warning can still report it.
            int finalStatus = (int)response.StatusCode;
            response.Dispose();
            SimpleLogger.Warn(
                $"[LuxApiClient] {operation}: Server denied access despite valid sign-in (HTTP {finalStatus} after token refresh). Please contact your administrator.");
            throw new ServerAuthorizationException("Server denied access despite valid sign-in. Please contact your administrator.");
        }

        /// <summary>
        /// A 401 is always a token rejection. A 403 is treated as one only when its error kind
        /// mentions the token — the server guard also returns 403 for plain license denials
        /// (expired/invalid license), which a refresh cannot fix and must not trigger a retry.
        /// </summary>
        private static async Task<bool> IsTokenRejectionAsync(HttpResponseMessage response)
        {
            // Any 401 counts as a token rejection without inspecting the body.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                return true;
            }

            // Every status other than 401 and 403 is passed back to the caller unchanged,
            // including other errors, which the caller's own status check handles.
            if (response.StatusCode != System.Net.HttpStatusCode.Forbidden)
            {
                return false;
            }

            // A 403 with an empty or whitespace body is treated as a plain denial and is not
            // retried.
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(body))
            {
                return false;
            }

            try
            {
                // Matching is case-insensitive. For example, an ErrorType of "invalid_token" or
                // "JWTExpired" triggers the retry, while "license_expired" or a missing ErrorType
                // does not.
                var errorBody = JsonSerializer.Deserialize<ApiResponseStatus>(body);
                string? errorType = errorBody?.ErrorType;
                return errorType != null
                       && (errorType.Contains("token", StringComparison.OrdinalIgnoreCase)
                           || errorType.Contains("jwt", StringComparison.OrdinalIgnoreCase));
            }
            catch (JsonException)
            {
                // A 403 body that is not valid JSON is treated as a plain denial and returned to
                // the caller.
                return false;
            }
        }

        /// <summary>
        /// Encodes a scene via the ASGI /encode endpoint and returns the encoded image.npy bytes.
        /// </summary>
        public async Task<byte[]?> FetchEncodeAsync(ApiPayloadRun payload, CancellationToken ct = default)
        {
            try
            {
                // The endpoint is the configured base URL with "/encode" appended.
                string url = Constants.ApiBaseUrl + "/encode";
                SentryService.Breadcrumb("API encode request sent", "api");

                var encMesh = payload.Mesh ?? new List<double[]>();
                // The request body is built exactly as for the simulation run, as inline JSON with
                // a null mesh replaced.
                var encContentFactory = PrepareMeshContent(payload, encMesh, false, out double encPayloadMb, out string encTransport);
                SimpleLogger.Debug($"[LuxApiClient] Sending encode request to {url}, payload {encPayloadMb:F2} MB, transport: {encTransport}...");

                using var response = await SendAuthenticatedAsync("Encode", () =>
                    new HttpRequestMessage(HttpMethod.Post, url) { Content = encContentFactory() },
                    ct).ConfigureAwait(false);

                // Only a success status leads on to reading the ZIP; any other status is logged
                // with its body and returns null.
                if (!response.IsSuccessStatusCode)
                {
                    string errorBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    LogHttpError("Encode", response, errorBody);

                    return null;
                }

                // Response is a ZIP containing image.npy
                using var zipStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                // The buffered body is read as a ZIP archive. A body that is not a valid ZIP
                // throws InvalidDataException, which the generic catch turns into null.
                using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
                // Only the entry named image.npy is used; any other entries are ignored.
                var imageEntry = archive.GetEntry("image.npy");
                if (imageEntry == null)
                {
                    SimpleLogger.Error("[LuxApiClient] Encode response ZIP does not contain 'image.npy'.");

                    return null;
                }

                // The entry is copied into memory so its bytes remain available after the archive
                // and response are disposed at method end.
                using var entryStream = imageEntry.Open();
                using var ms = new MemoryStream();
                await entryStream.CopyToAsync(ms).ConfigureAwait(false);
                SimpleLogger.Debug($"[LuxApiClient] Encode response: image.npy ({ms.Length} bytes)");

                // ToArray returns a copy of the buffer sized to the entry's length.
                return ms.ToArray();
            }
            catch (AuthenticationRequiredException)
            {
                // Rethrown so sign-in failures are not swallowed into the null returned for
                // network errors.
                throw;
            }
            catch (ServerAuthorizationException)
            {
                throw;
            }
            catch (HttpRequestException httpEx)
            {
                SimpleLogger.Error($"[LuxApiClient] Network error during encode request: {httpEx.Message}");

                return null;
            }
            catch (TaskCanceledException)
            {
                SimpleLogger.Error("[LuxApiClient] Encode timed out after 60s.");
                return null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[LuxApiClient] Unexpected error during encode request: {ex.Message}");

                return null;
            }
        }

        /// <summary>
        /// Always logs the status code and reason phrase, then tries to explain the failure from
        /// the body.
        /// </summary>
        private static void LogHttpError(string operation, HttpResponseMessage response, string responseContent)
        {
            SimpleLogger.Error($"[LuxApiClient] {operation} request failed: HTTP {(int)response.StatusCode} {response.ReasonPhrase}");

            // An empty or whitespace body leaves only the status line in the log.
            if (!string.IsNullOrWhiteSpace(responseContent))
            {
                try
                {
                    var errorObj = JsonSerializer.Deserialize<ApiResponseStatus>(responseContent);
                    // A body that parses but has no Error member falls through to the raw dump, as
                    // does a body that is not JSON.
                    if (errorObj?.Error != null)
                    {
                        // The formatted error is logged when present; otherwise the raw Error text
                        // is used.
                        string explanation = errorObj.FormattedError ?? errorObj.Error;
                        SimpleLogger.Error($"[LuxApiClient] Server error: {explanation}");
                        return;
                    }
                }
                catch (JsonException)
                {
                    // Ignore deserialization errors for error messages
                }

                // The unparsed body is logged at debug level only.
                SimpleLogger.Debug($"[LuxApiClient] Raw server response: {responseContent}");
            }
        }
    }
}
