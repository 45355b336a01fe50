/*
 * Runs one room's daylight simulation against a remote API. It confirms the server answers, then
 * converts Revit geometry into meter-based mesh and polygon data measured from ground level. It
 * fetches obstruction angles for each window and door, posts a /run request, and returns the raw
 * response, a processed result and a viewer payload. The obstruction step writes angles onto the
 * window and door objects themselves, so it must finish before the /run payload is built, because
 * that payload reads those angles to choose between the real context mesh and a dummy one. Async
 * client calls are blocked on from synchronous code through Task.Run. Authentication exceptions
 * from the obstruction and encode steps propagate to the caller, while other per-opening failures
 * are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using LUX.Models;
using LUX.Models.Api.Obstruction;
using LUX.Models.Api.Run;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// Manages the complete daylight simulation and obstruction analysis workflow.
    /// Obstruction calculations run in parallel (max 6 concurrent) for improved performance.
    /// </summary>
    public class ApiRequestManager
    {
        /// <summary>
        /// Shared by every request this instance makes, including the obstruction calls that run
        /// concurrently.
        /// </summary>
        private readonly LuxApiClient _apiClient;

        /// <summary>
        /// Maximum concurrent obstruction calculations to avoid session overload.
        /// </summary>
        private const int MaxObstructionConcurrency = 6;

        /// <summary>
        /// Creates its own client, so callers that need a configured or fake client must use the
        /// injecting constructor.
        /// </summary>
        public ApiRequestManager()
        {
            _apiClient = new LuxApiClient();
        }

        /// <summary>
        /// Constructor with API client injection for testing.
        /// </summary>
        public ApiRequestManager(LuxApiClient apiClient)
        {
            // A null client is rejected here so later calls never fail on a missing client.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        /// <summary>
        /// Exports room data to JSON, calculates obstruction angles and sends to /run.
        /// </summary>
        public (ApiResponseRun response, DaylightResult result, GeometryPayload viewerPayload) ExportRoomSimulation(
            RoomData room,
            List<WindowData> windows,
            List<DoorData> doors,
            List<Solid> contextSolids,
            string outputFolderPath,
            CancellationToken ct = default)
        {
            // If the server is unreachable, no geometry is converted and the caller gets three
            // nulls rather than an exception.
            if (!CheckServerAvailability(ct))
            {
                return (null, null, null);
            }

            // The ground elevation is converted to meters once. Every Z value sent to the API
            // subtracts it, so heights are measured from ground rather than from the model origin.
            double groundLevelOffset = room.GroundLevelElevation * Constants.FEET_TO_METERS;
            SimpleLogger.Debug($"[ApiRequestManager] Ground level offset: {groundLevelOffset:F3}m");

            SimpleLogger.Info("[ApiRequestManager] Creating context mesh...");
            // The same mesh is reused for obstruction requests, the /run payload (unless
            // bypassed), encode debugging and the viewer.
            var apiMesh = GeometryUtils.ConvertSolidsToApiMesh(contextSolids, groundLevelOffset);
            SimpleLogger.Info($"[ApiRequestManager] Mesh: {apiMesh.Count} triangle points.");

            // A room without a polygon sends an empty list to the obstruction endpoint instead of
            // null.
            var apiRoomPolygon = room.RoomPolygon != null
                ? GeometryUtils.ConvertRoomPolygonToApi(room.RoomPolygon)
                : new List<double[]>();

            // Windows and doors are merged behind one interface so a single parallel pass fills in
            // angles for both.
            var allTargets = windows.Cast<IObstructionTarget>().Concat(doors.Cast<IObstructionTarget>()).ToList();

            // Parallel obstruction calculation for all windows + doors
            FetchObstructionAnglesParallel(
                room.RoomId, apiRoomPolygon, apiMesh, groundLevelOffset,
                outputFolderPath, allTargets, ct);

            // Must run after the obstruction pass, because it reads the HorizonAngles and
            // ZenithAngles that pass stored on each window and door.
            var payload = BuildRunPayload(room, windows, doors, apiMesh, groundLevelOffset);

            // Debug: Save payload JSON
            SaveJsonToFile(payload, outputFolderPath, $"room_{room.RoomId.Value}_run_request.json");

            // On a failed /run, response may still be non-null while result is null. The encode
            // debug and viewer steps below still run in that case.
            var (response, result) = SendSimulationRequest(payload, room, outputFolderPath, ct);

            // Encode debugging repeats work per opening and is gated by the same flag that enables
            // the JSON debug files.
            if (Constants.EnableEncodeDebug)
            {
                ProcessEncodeDebug(payload, apiMesh, room.RoomId, outputFolderPath, ct);
            }

            // The viewer payload receives the original Revit solids as well as the converted mesh.
            // A failure here yields null instead of aborting the export.
            var viewerPayload = BuildViewerPayload(room, windows, doors, contextSolids, apiMesh, groundLevelOffset);

            return (response, result, viewerPayload);
        }

        /// <summary>
        /// Checks API server availability via /status endpoint.
        /// </summary>
        public bool CheckServerAvailability(CancellationToken ct = default)
        {
            // The async status call runs on the thread pool and is blocked on, so this method can
            // be called from synchronous Revit code. A cancelled token surfaces as an exception
            // rather than false.
            var serverStatus = Task.Run(() => _apiClient.CheckServerStatusAsync(ct), ct).GetAwaiter().GetResult();
            if (serverStatus == null || !serverStatus.IsRunning)
            {
                // A null status and a status that reports not running are handled the same way.
                // Only the log text differs.
                var errorDetail = serverStatus?.FormattedError ?? "Server unreachable or not running";
                SimpleLogger.Error($"[ApiRequestManager] API server not available: {errorDetail}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends /run request and processes the response.
        /// </summary>
        private (ApiResponseRun? response, DaylightResult? result) SendSimulationRequest(
            ApiPayloadRun payload, RoomData room, string outputFolderPath, CancellationToken ct)
        {
            SimpleLogger.Info("[ApiRequestManager] Sending /run request...");

            // Blocks until the simulation response arrives, using the same thread-pool wrapper as
            // the status check.
            var response = Task.Run(() => _apiClient.RunSimulationAsync(payload, ct), ct).GetAwaiter().GetResult();

            if (response == null || !response.IsSuccess)
            {
                // When response is null the message reads "Status: null", because both
                // null-conditionals fall back.
                var errorDetail = response?.FormattedError ?? $"Status: {response?.Status ?? "null"}";
                SimpleLogger.Warn(WarningCode.W3002_ApiSimulationFailed, errorDetail);
                // The failed response is still returned so the caller can inspect its error
                // details.
                return (response, null);
            }

            SimpleLogger.Info("[ApiRequestManager] Simulation completed successfully.");

            var resultProcessor = new SimulationResultProcessor();
            // The room is passed along with the response, so pixel counts and validity are
            // interpreted for this specific room.
            var result = resultProcessor.ProcessResponse(response, room);

            if (result != null)
            {
                SimpleLogger.Info($"[ApiRequestManager] Result: {result.ValidPixelCount} valid pixels " +
                    $"out of {result.TotalPixelCount} total.");
            }

            // Only successful responses reach this save. Failures are logged but never written to
            // disk.
            SaveJsonToFile(response, outputFolderPath, $"room_{room.RoomId.Value}_run_response.json");

            return (response, result);
        }

        /// <summary>
        /// Fetches obstruction angles for all windows and doors in parallel
        /// with a semaphore limiting concurrency to MaxObstructionConcurrency.
        /// </summary>
        private void FetchObstructionAnglesParallel(
            ElementId roomId,
            List<double[]> roomPolygonApi,
            List<double[]> apiMesh,
            double groundLevelZ_m,
            string outputFolderPath,
            List<IObstructionTarget> targets,
            CancellationToken ct)
        {
            // With no windows or doors, no semaphore or tasks are created.
            if (targets.Count == 0)
            {
                SimpleLogger.Debug("[ApiRequestManager] No obstruction targets to process.");
                return;
            }

            // Targets without usable sill geometry are dropped before any request. They are still
            // counted in the final failed or skipped total.
            var valid = targets.Where(t => t.HasValidObstructionGeometry).ToList();
            var invalidCount = targets.Count - valid.Count;

            if (invalidCount > 0)
            {
                SimpleLogger.Warn(WarningCode.W2001_ElementNoCenterPoint,
                    $"{invalidCount} target(s) skipped (missing SillExtendedCorner data)");
            }

            if (valid.Count == 0) return;

            SimpleLogger.Info($"[ApiRequestManager] --- Obstruction analysis: {valid.Count} target(s), max {MaxObstructionConcurrency} parallel ---");

            // Caps in-flight obstruction requests at six. It is disposed only after the blocking
            // wait below, when every task has released it.
            using var semaphore = new SemaphoreSlim(MaxObstructionConcurrency);

            // ToArray starts every task at once. Each task waits on the semaphore, so with 10
            // valid targets six requests run and four wait for a slot.
            var tasks = valid.Select(async target =>
            {
                // Waiting happens before the try block, so a cancellation during the wait does not
                // release a slot that was never taken.
                await semaphore.WaitAsync(ct).ConfigureAwait(false);
                try
                {
                    return await ProcessSingleObstructionAsync(
                        target, roomPolygonApi, apiMesh, groundLevelZ_m, outputFolderPath, ct).ConfigureAwait(false);
                }
                finally
                {
                    semaphore.Release();
                }
            }).ToArray();

            // Authentication exceptions re-thrown by ProcessSingleObstructionAsync
            // are re-raised here by GetAwaiter + GetResult.
            var results = Task.Run(() => Task.WhenAll(tasks), ct).GetAwaiter().GetResult();

            var successCount = results.Count(r => r);
            var failCount = results.Count(r => !r);
            // Invalid targets are added to the failures. For example, 10 targets with 2 invalid
            // and 7 successes logs "7 succeeded, 3 failed/skipped".
            SimpleLogger.Info($"[ApiRequestManager] --- Obstruction complete: {successCount} succeeded, {failCount + invalidCount} failed/skipped ---");
        }

        /// <summary>
        /// Processes obstruction for a single window or door.
        /// </summary>
        private async Task<bool> ProcessSingleObstructionAsync(
            IObstructionTarget target,
            List<double[]> roomPolygonApi,
            List<double[]> apiMesh,
            double groundLevelZ_m,
            string outputFolderPath,
            CancellationToken ct)
        {
            try
            {
                // The key combines the prefix and element ID and must match the key the response
                // dictionaries are looked up with below.
                string targetKey = $"{target.ApiKeyPrefix}_{target.ElementId.Value}";

                double[] apiCorner1 = GeometryUtils.ConvertRevitPointToApi(target.SillExtendedCorner1);
                double[] apiCorner2 = GeometryUtils.ConvertRevitPointToApi(target.SillExtendedCorner2);
                // Heights go from feet to meters and are then offset by ground level. For example,
                // a sill at 12.0 m, an opening 1.5 m tall and ground at 10.0 m give Z1 = 2.0 and
                // Z2 = 3.5.
                double zBottom = target.GlobalSillZ * Constants.FEET_TO_METERS;
                double zTop = zBottom + target.OpeningHeight * Constants.FEET_TO_METERS;

                // Coordinates are rounded to three decimals, which is millimeter precision in
                // meters.
                var apiWindow = new ApiWindowObstruction
                {
                    X1 = Math.Round(apiCorner1[0], 3),
                    Y1 = Math.Round(apiCorner1[1], 3),
                    Z1 = Math.Round(zBottom - groundLevelZ_m, 3),
                    X2 = Math.Round(apiCorner2[0], 3),
                    Y2 = Math.Round(apiCorner2[1], 3),
                    Z2 = Math.Round(zTop - groundLevelZ_m, 3)
                };

                // Each request carries the full room polygon and mesh but only this one opening,
                // so requests for different targets are independent.
                var requestPayload = new ApiPayloadObstructionV2
                {
                    RoomPolygon = roomPolygonApi,
                    Mesh = apiMesh,
                    Windows = new Dictionary<string, ApiWindowObstruction> { { targetKey, apiWindow } }
                };

                var response = await _apiClient.GetObstructionAnglesV2Async(requestPayload, ct).ConfigureAwait(false);

                if (response != null && response.IsSuccess)
                {
                    // A key missing from the response sets the angles to null, overwriting earlier
                    // values. BuildRunPayload then counts this opening as incomplete.
                    target.HorizonAngles = response.Horizon?.ContainsKey(targetKey) == true
                        ? response.Horizon[targetKey] : null;
                    target.ZenithAngles = response.Zenith?.ContainsKey(targetKey) == true
                        ? response.Zenith[targetKey] : null;
                    target.DirectionAngle = response.DirectionAngle?.ContainsKey(targetKey) == true
                        ? response.DirectionAngle[targetKey] : null;

                    // Unlike the angles, reference points are only assigned when present, so a
                    // missing key leaves any earlier value in place.
                    if (response.ReferencePoint?.ContainsKey(targetKey) == true)
                    {
                        var refPoint = response.ReferencePoint[targetKey];
                        target.ObstructionReferencePoint = new double[] { refPoint.X, refPoint.Y, refPoint.Z };
                    }

                    if (response.ExternalReferencePoint?.ContainsKey(targetKey) == true)
                    {
                        var extRefPoint = response.ExternalReferencePoint[targetKey];
                        target.ExternalObstructionReferencePoint = new double[] { extRefPoint.X, extRefPoint.Y, extRefPoint.Z };
                    }

                    SimpleLogger.Info($"[ApiRequestManager] {targetKey}: Obstruction OK - {target.HorizonAngles?.Count ?? 0} horizon, " +
                        $"{target.ZenithAngles?.Count ?? 0} zenith angles");

                    // Written only on success and only when debug artifacts are enabled.
                    SaveJsonToFile(response, outputFolderPath, $"{targetKey}_obstruction_v2_response.json");

                    return true;
                }

                // Non-success response — log at W3003 and continue
                var errorDetail = response?.FormattedError ?? "No response";
                // Reported as a per-opening warning. The remaining targets and the later /run
                // still proceed.
                SimpleLogger.Warn(WarningCode.W3003_ObstructionAnalysisFailed, $"{targetKey}: {errorDetail}");
                return false;
            }
            catch (Core.Auth.AuthenticationRequiredException)
            {
                // Must NOT be swallowed — propagate so /run is not executed
                throw;
            }
            catch (Core.Auth.ServerAuthorizationException)
            {
                // Must NOT be swallowed — server rejected the token
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a network or conversion error, fails only this
                // target. The parallel pass keeps going.
                SimpleLogger.Error($"[ApiRequestManager] {target.ApiKeyPrefix}_{target.ElementId}: Obstruction exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Builds complete /run payload with windows, doors, and calculated angles.
        /// </summary>
        private ApiPayloadRun BuildRunPayload(
            RoomData room,
            List<WindowData> windows,
            List<DoorData> doors,
            List<double[]> apiMesh,
            double groundLevelZ_m)
        {
            // Windows need both sill corners. Doors must also be valid candidates, so a door can
            // get obstruction angles yet be left out of the /run payload.
            var validWindows = windows.Where(w => w.SillExtendedCorner1 != null && w.SillExtendedCorner2 != null).ToList();
            var validDoors = doors.Where(d => d.IsValidCandidate && d.SillExtendedCorner1 != null && d.SillExtendedCorner2 != null).ToList();

            // Track incomplete openings to decide whether to bypass obstruction.
            // Send a dummy mesh if ALL openings have complete angles.
            // Keep the real mesh if ANY opening lacks angles — the server must compute the fallback.
            var incompleteOpenings = new List<string>();
            foreach (var w in validWindows)
            {
                // An opening counts as complete only with exactly 64 horizon and 64 zenith values.
                // A count of 63 or a null list makes it incomplete.
                bool hasHorizon = w.HorizonAngles?.Count == 64;
                bool hasZenith = w.ZenithAngles?.Count == 64;
                if (!hasHorizon || !hasZenith)
                {
                    incompleteOpenings.Add($"window_{w.WindowId.Value}");
                }
            }
            foreach (var d in validDoors)
            {
                bool hasHorizon = d.HorizonAngles?.Count == 64;
                bool hasZenith = d.ZenithAngles?.Count == 64;
                if (!hasHorizon || !hasZenith)
                {
                    incompleteOpenings.Add($"door_{d.DoorId.Value}");
                }
            }

            // The warning is only informative. Incomplete openings are still sent, with null or
            // partial angles, so the server can compute them itself.
            if (incompleteOpenings.Count > 0)
            {
                int totalOpenings = validWindows.Count + validDoors.Count;
                SimpleLogger.Warn(
                    WarningCode.W3004_ObstructionAnglesIncomplete,
                    $"{incompleteOpenings.Count}/{totalOpenings} opening(s) without complete angles in /run payload — " +
                    $"server will compute fallback obstruction for these. " +
                    $"Likely cause: obstruction timeout or 413 (oversized mesh). " +
                    $"Affected: {string.Join(", ", incompleteOpenings)}");
            }

            // Bypass obstruction when every opening has valid angles
            bool bypassObstruction = incompleteOpenings.Count == 0 && (validWindows.Count + validDoors.Count) > 0;
            // The dummy mesh is used only when there is at least one opening and none is
            // incomplete. With zero openings the real mesh is kept. For example, 3 windows where
            // one has 63 horizon values send the real mesh.
            var runMesh = bypassObstruction
                ? Constants.ObstructionBypassDummyMesh
                : apiMesh;

            if (bypassObstruction)
            {
                SimpleLogger.Info($"[ApiRequestManager] All {validWindows.Count + validDoors.Count} opening(s) have complete angles — " +
                    $"sending dummy mesh to /run (obstruction bypass active, saved {apiMesh.Count} mesh points).");
            }

            // The model type string is fixed here and also copied into each encode debug request.
            var runPayload = new ApiPayloadRun
            {
                ModelType = "df_default_2.0.2",
                Mesh = runMesh,
                Parameters = ConvertRoomParameters(room)
            };

            // Doors share the Windows dictionary with windows. The "window_" and "door_" prefixes
            // keep their keys from colliding when IDs are equal.
            foreach (var window in validWindows)
            {
                string windowKey = $"window_{window.WindowId.Value}";
                runPayload.Parameters.Windows[windowKey] = ConvertWindowParameters(window, groundLevelZ_m);
            }

            foreach (var door in validDoors)
            {
                string doorKey = $"door_{door.DoorId.Value}";
                runPayload.Parameters.Windows[doorKey] = ConvertDoorParameters(door, groundLevelZ_m);
            }

            return runPayload;
        }

        /// <summary>
        /// Converts room data to API payload parameters.
        /// </summary>
        private ApiParametersRun ConvertRoomParameters(RoomData room)
        {
            // Heights are converted from feet to meters and rounded to three decimals. Unlike
            // opening Z values, they are not offset by ground level.
            var parameters = new ApiParametersRun
            {
                HeightRoofOverFloor = Math.Round(room.HeightRoofOverFloor * Constants.FEET_TO_METERS, 3),
                FloorHeightAboveTerrain = Math.Round(room.HeightFloorOverTerrain * Constants.FEET_TO_METERS, 3)
            };

            // The room polygon is left unset when the room has none.
            if (room.RoomPolygon != null)
            {
                parameters.RoomPolygon = GeometryUtils.ConvertRoomPolygonToApi(room.RoomPolygon);
            }

            return parameters;
        }

        /// <summary>
        /// Converts window data to API window parameters.
        /// Z values are made relative to the ground level.
        /// </summary>
        private ApiWindowRun ConvertWindowParameters(WindowData window, double groundLevelZ_m)
        {
            // Corners go through the same conversion as in the obstruction request, so both
            // endpoints see one opening at the same XY position.
            double[] apiCorner1 = GeometryUtils.ConvertRevitPointToApi(window.SillExtendedCorner1);
            double[] apiCorner2 = GeometryUtils.ConvertRevitPointToApi(window.SillExtendedCorner2);
            // Z1 is the sill and Z2 is the sill plus the window height, both relative to ground.
            double sillZ_m = window.GlobalSillZ * Constants.FEET_TO_METERS;

            // The frame ratio is the complement of the glazing ratio. For example, a glazing ratio
            // of 0.8 gives 0.2.
            return new ApiWindowRun
            {
                X1 = Math.Round(apiCorner1[0], 3),
                X2 = Math.Round(apiCorner2[0], 3),
                Y1 = Math.Round(apiCorner1[1], 3),
                Y2 = Math.Round(apiCorner2[1], 3),
                Z1 = Math.Round(sillZ_m - groundLevelZ_m, 3),
                Z2 = Math.Round(sillZ_m + window.WindowHeight * Constants.FEET_TO_METERS - groundLevelZ_m, 3),
                WindowFrameRatio = Math.Round(1.0 - window.GlazingRatio, 3),
                Horizon = window.HorizonAngles,
                Zenith = window.ZenithAngles
            };
        }

        /// <summary>
        /// Converts door data to API window parameters.
        /// Z values are made relative to the ground level.
        /// </summary>
        private ApiWindowRun ConvertDoorParameters(DoorData door, double groundLevelZ_m)
        {
            // Doors are sent in the same shape as windows, using the door height for the top edge.
            double[] apiCorner1 = GeometryUtils.ConvertRevitPointToApi(door.SillExtendedCorner1);
            double[] apiCorner2 = GeometryUtils.ConvertRevitPointToApi(door.SillExtendedCorner2);
            double sillZ_m = door.GlobalSillZ * Constants.FEET_TO_METERS;

            // Same field mapping as ConvertWindowParameters. Horizon and zenith may be null when
            // no angles were obtained.
            return new ApiWindowRun
            {
                X1 = Math.Round(apiCorner1[0], 3),
                X2 = Math.Round(apiCorner2[0], 3),
                Y1 = Math.Round(apiCorner1[1], 3),
                Y2 = Math.Round(apiCorner2[1], 3),
                Z1 = Math.Round(sillZ_m - groundLevelZ_m, 3),
                Z2 = Math.Round(sillZ_m + door.DoorHeight * Constants.FEET_TO_METERS - groundLevelZ_m, 3),
                WindowFrameRatio = Math.Round(1.0 - door.GlazingRatio, 3),
                Horizon = door.HorizonAngles,
                Zenith = door.ZenithAngles
            };
        }

        /// <summary>
        /// Processes encode debug data by calling /encode for each window separately.
        /// Each window is sent with the full mesh but only its own window segment.
        /// </summary>
        private void ProcessEncodeDebug(
            ApiPayloadRun payload, List<double[]> originalMesh, ElementId roomId, string outputFolderPath, CancellationToken ct)
        {
            // The dictionary holds both windows and doors, so this count covers both. Each entry
            // is requested one after another, not in parallel.
            SimpleLogger.Info($"[ApiRequestManager] Encode debug: fetching {payload.Parameters.Windows.Count} window(s)...");

            // Each entry is sent alone with the original mesh rather than any dummy mesh, and
            // without angles, so the server builds its encoding from geometry.
            foreach (var windowEntry in payload.Parameters.Windows)
            {
                try
                {
                    // Build single-window payload with original mesh
                    var singleWindowPayload = new ApiPayloadRun
                    {
                        ModelType = payload.ModelType,
                        Mesh = originalMesh,
                        Parameters = new ApiParametersRun
                        {
                            HeightRoofOverFloor = payload.Parameters.HeightRoofOverFloor,
                            FloorHeightAboveTerrain = payload.Parameters.FloorHeightAboveTerrain,
                            RoomPolygon = payload.Parameters.RoomPolygon,
                            CeilingReflectance = payload.Parameters.CeilingReflectance,
                            HorizontalReflectance = payload.Parameters.HorizontalReflectance,
                            VerticalReflectance = payload.Parameters.VerticalReflectance,
                            FacadeReflectance = payload.Parameters.FacadeReflectance,
                            TerrainReflectance = payload.Parameters.TerrainReflectance,
                            Windows = new Dictionary<string, ApiWindowRun>
                            {
                                { windowEntry.Key, new ApiWindowRun
                                {
                                    X1 = windowEntry.Value.X1, Y1 = windowEntry.Value.Y1, Z1 = windowEntry.Value.Z1,
                                    X2 = windowEntry.Value.X2, Y2 = windowEntry.Value.Y2, Z2 = windowEntry.Value.Z2,
                                    WindowFrameRatio = windowEntry.Value.WindowFrameRatio
                                    // No Horizon/Zenith
                                }}
                            }
                        }
                    };

                    // Debug: Save encode request JSON (single window)
                    SaveJsonToFile(singleWindowPayload, outputFolderPath, $"room_{roomId.Value}_{windowEntry.Key}_encode_request.json");

                    // Blocks on the async encode call. A null result is skipped quietly, and the
                    // .npy file is written only when artifacts are enabled and a folder is set.
                    byte[] encodeData = Task.Run(() => _apiClient.FetchEncodeAsync(singleWindowPayload, ct), ct).GetAwaiter().GetResult();
                    if (encodeData != null && ShouldWriteDebugArtifacts(outputFolderPath))
                    {
                        string encodePath = Path.Combine(outputFolderPath, $"room_{roomId.Value}_{windowEntry.Key}_encode.npy");
                        File.WriteAllBytes(encodePath, encodeData);
                        SimpleLogger.Info($"[ApiRequestManager] Encode debug: saved {encodeData.Length} bytes → {encodePath}");
                    }
                }
                catch (Core.Auth.AuthenticationRequiredException)
                {
                    // Must NOT be swallowed — propagate so no further work is done
                    throw;
                }
                catch (Core.Auth.ServerAuthorizationException)
                {
                    // Must NOT be swallowed — propagate so no further work is done
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are logged per entry and the loop moves on to the next
                    // opening.
                    SimpleLogger.Warn(WarningCode.W3001_JsonSerializationError,
                        $"Encode debug failed for {windowEntry.Key}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Builds viewer geometry payload from processed data.
        /// Returns null if viewer payload building fails (non-critical error).
        /// </summary>
        private GeometryPayload? BuildViewerPayload(
            RoomData room,
            List<WindowData> windows,
            List<DoorData> doors,
            List<Solid> contextSolids,
            List<double[]> apiMesh,
            double groundLevelZ_m)
        {
            // Every exception from building the viewer payload is caught and turned into a null
            // result.
            try
            {
                var viewerService = new GeometryViewerService();
                return viewerService.BuildGeometryPayload(room, windows, doors, contextSolids, apiMesh, groundLevelZ_m);
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn(WarningCode.W4103_ViewerUpdateFailed, "Failed to build viewer payload: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Calculates the angle of a direction vector in radians, in [0, 2π),
        /// measured counterclockwise from +X.
        /// </summary>
        private double CalculateDirectionAngle(XYZ revitVector)
        {
            // Only X and Y are read. Z is ignored, so the angle is taken in plan.
            double dx = revitVector.X;
            double dy = revitVector.Y;
            double angleRad = Math.Atan2(dy, dx);

            // Atan2 returns values in (−π, π], so negative results are shifted up by 2π. For
            // example, (0, −1) gives −π/2, which becomes 3π/2.
            if (angleRad < 0)
            {
                angleRad += 2 * Math.PI;
            }

            return angleRad;
        }

        /// <summary>
        /// Serializes object to JSON and saves to file. Used for debugging request and response payloads.
        /// </summary>
        private static void SaveJsonToFile(object data, string folderPath, string fileName)
        {
            // Both the JSON request and response dumps depend on the encode debug flag, not on a
            // separate setting.
            if (!ShouldWriteDebugArtifacts(folderPath))
            {
                return;
            }

            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                // Serialization and file errors are logged as warnings and never thrown to the
                // caller.
                string json = JsonSerializer.Serialize(data, options) ?? "null";

                string filePath = Path.Combine(folderPath, fileName);
                File.WriteAllText(filePath, json);

                SimpleLogger.Debug($"[ApiRequestManager] JSON saved: {filePath}");
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn(WarningCode.W3001_JsonSerializationError, $"{fileName}: {ex.Message}");
            }
        }

        private static bool ShouldWriteDebugArtifacts(string folderPath)
        {
            // Both conditions must hold: the debug flag is on, and the folder is not null, empty
            // or whitespace.
            return Constants.EnableEncodeDebug && !string.IsNullOrWhiteSpace(folderPath);
        }
    }
}
