using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Core.Auth;
using LUX.Models;
using LUX.Models.Api.Run;
using LUX.UI;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// Main service for orchestrating daylight analysis workflow
    /// </summary>
    public class DaylightAnalysisService
    {
        private readonly RevitDataCollector _collector;
        private readonly BuildingAnalyzer _buildingAnalyzer;
        private readonly RoomAnalyzer _roomAnalyzer;
        private readonly WindowAnalyzer _windowAnalyzer;
        private readonly DoorAnalyzer _doorAnalyzer;
        private readonly ContextAnalyzer _contextAnalyzer;
        private readonly ApiRequestManager _apiManager;
        private readonly RoomGeometryMerger _geometryMerger;
        private readonly DaylightHeatmapVisualizer _heatmapVisualizer;
        private readonly GeometryViewerService _viewerService;
        /// <summary>
        /// This may be null, which means large clusters are analysed without asking.
        /// </summary>
        private readonly Func<int, string, bool> _clusterConfirmation;

        /// <summary>
        /// Initializes a new instance of the DaylightAnalysisService.
        /// </summary>
        /// <param name="clusterConfirmation">Optional confirmation callback fired when a connected-room
        /// cluster exceeds 5 rooms (e.g. open floor plans). Receives (clusterRoomCount, roomNumbersList);
        /// returns true to proceed with the analysis, false to cancel that room's analysis. When null,
        /// no confirmation is requested.</param>
        public DaylightAnalysisService(Func<int, string, bool> clusterConfirmation = null)
            : this(new RevitDataCollector(),
                   new BuildingAnalyzer(),
                   new RoomAnalyzer(),
                   new WindowAnalyzer(),
                   new DoorAnalyzer(),
                   new ContextAnalyzer(),
                   new ApiRequestManager(),
                   new RoomGeometryMerger(),
                   new DaylightHeatmapVisualizer(),
                   new GeometryViewerService(),
                   clusterConfirmation)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DaylightAnalysisService with dependency injection
        /// </summary>
        public DaylightAnalysisService(
            RevitDataCollector collector,
            BuildingAnalyzer buildingAnalyzer,
            RoomAnalyzer roomAnalyzer,
            WindowAnalyzer windowAnalyzer,
            DoorAnalyzer doorAnalyzer,
            ContextAnalyzer contextAnalyzer,
            ApiRequestManager apiManager,
            RoomGeometryMerger geometryMerger,
            DaylightHeatmapVisualizer heatmapVisualizer,
            GeometryViewerService viewerService,
            Func<int, string, bool> clusterConfirmation = null)
        {
            _collector = collector ?? throw new ArgumentNullException(nameof(collector));
            _buildingAnalyzer = buildingAnalyzer ?? throw new ArgumentNullException(nameof(buildingAnalyzer));
            _roomAnalyzer = roomAnalyzer ?? throw new ArgumentNullException(nameof(roomAnalyzer));
            _windowAnalyzer = windowAnalyzer ?? throw new ArgumentNullException(nameof(windowAnalyzer));
            _doorAnalyzer = doorAnalyzer ?? throw new ArgumentNullException(nameof(doorAnalyzer));
            _contextAnalyzer = contextAnalyzer ?? throw new ArgumentNullException(nameof(contextAnalyzer));
            _apiManager = apiManager ?? throw new ArgumentNullException(nameof(apiManager));
            _geometryMerger = geometryMerger ?? throw new ArgumentNullException(nameof(geometryMerger));
            _heatmapVisualizer = heatmapVisualizer ?? throw new ArgumentNullException(nameof(heatmapVisualizer));
            _viewerService = viewerService ?? throw new ArgumentNullException(nameof(viewerService));
            _clusterConfirmation = clusterConfirmation;
        }

        /// <summary>
        /// Analyzes multiple selected rooms using a shared project context.
        /// Elements are only visualized via API calls, but all results are buffered
        /// and loaded into the 3D Viewer in a single batch at the end.
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="selectedRooms">List of rooms to analyze</param>
        /// <param name="view3d">3D view context</param>
        /// <returns>Batch analysis result containing results for all rooms</returns>
        public BatchAnalysisResult AnalyzeRooms(Document doc, List<Room> selectedRooms, View3D view3d)
        {
            // The stopwatch starts before validation, so the elapsed time in any failed result
            // includes the preflight.
            var overallStopwatch = Stopwatch.StartNew();
            
            try
            {
                SentryService.Breadcrumb(
                    $"Batch analysis started for {selectedRooms.Count} room(s)",
                    category: "analysis");
                SimpleLogger.Info($"[DaylightAnalysisService] === Batch analysis started for {selectedRooms.Count} room(s) ===");
                SimpleLogger.Info($"[DaylightAnalysisService] Log file location: {SimpleLogger.GetLogFilePath()}");
                
                // Validation failures are caught by the generic catch below and become a failed
                // batch result with TotalErrors = 1. They are not rethrown.
                ValidateInputs(selectedRooms, view3d);
                LogAnalysisSettings();

                // Preflight: check that the API server is reachable before building context or attempting
                // any per-room analysis. Returns a failed batch result rather than throwing so callers
                // can show a friendly error dialog.
                if (!_apiManager.CheckServerAvailability())
                {
                    // Returning here happens before heatmap cleanup, so nothing in the view has
                    // been touched yet.
                    return new BatchAnalysisResult(new List<RoomAnalysisResult>(), overallStopwatch.Elapsed) { TotalErrors = 1 };
                }

                // Automatically clean up any existing heatmaps in this view to avoid poor performance
                SimpleLogger.Info("[DaylightAnalysisService] Cleaning up all previous heatmaps...");
                // Cleanup runs before the context is built. If a later step fails, the view is
                // left without the old heatmaps.
                DaylightHeatmapVisualizer.CleanupAllHeatmaps(doc, view3d);

                // === SHARED PROJECT CONTEXT ===
                SimpleLogger.Info("[DaylightAnalysisService] Building shared project context...");
                var contextBuilder = new ProjectContextBuilder(_collector, _buildingAnalyzer, _contextAnalyzer);
                // The context is built once and shared by every cluster in this batch: adjacency
                // map, rooms and context solids.
                ProjectAnalysisContext context = contextBuilder.BuildContext(doc, selectedRooms);

                // Initialize debug export folder once if api debug is enabled
                string projectOutputFolder = string.Empty;
                if (Constants.EnableEncodeDebug)
                {
                    // The folder is only set when debug export is on. Otherwise an empty string is
                    // passed down as the output folder.
                    projectOutputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "LUX_API_Requests");
                    Directory.CreateDirectory(projectOutputFolder);
                    SimpleLogger.Info($"[DaylightAnalysisService] API debug export enabled: {projectOutputFolder}");
                }

                // === DEDUPLICATION: prevent analyzing the same room cluster multiple times ===
                // When several rooms that belong to the same connected cluster (linked via
                // separation lines) are selected, we only analyze the cluster once - the first
                // room found wins. Subsequent rooms that are part of an already-analyzed cluster
                // are skipped, because GetConnectedRoomCluster would otherwise return the identical
                // cluster, leading to redundant analyses.
                List<Room> uniqueRoomsToAnalyze = DeduplicateByCluster(selectedRooms, context);

                // Analyze each cluster-representative using the shared context
                var results = new List<RoomAnalysisResult>();
                for (int idx = 0; idx < uniqueRoomsToAnalyze.Count; idx++)
                {
                    Room selectedRoom = uniqueRoomsToAnalyze[idx];
                    SimpleLogger.Info($"[DaylightAnalysisService] Analyzing cluster {idx + 1}/{uniqueRoomsToAnalyze.Count}: " +
                        $"representative room '{selectedRoom.Name}' (Number: {selectedRoom.Number}, ID: {selectedRoom.Id})");
                    
                    try
                    {
                        // The full selection, not the deduplicated list, is passed as cluster
                        // scope. This matches the scope used during deduplication, so each
                        // representative rebuilds the same cluster that produced its key.
                        var result = AnalyzeSingleRoomWithContext(doc, selectedRoom, view3d, context, projectOutputFolder, selectedRooms);
                        results.Add(result);
                    }
                    catch (AuthenticationRequiredException)
                    {
                        // Must abort the whole batch on auth failure. Swallowing this would otherwise
                        // cause all remaining rooms to fail with the same 401 while the user sees
                        // no indication that they need to sign in.
                        SimpleLogger.Error("[DaylightAnalysisService] Authentication required — analysis aborted. Please sign in again.");
                        // Rethrowing here also skips the viewer update, so results of clusters
                        // already analysed are not shown.
                        throw;
                    }
                    catch (ServerAuthorizationException ex)
                    {
                        SimpleLogger.Error("[DaylightAnalysisService] Server denied access despite valid sign-in — analysis aborted. " + ex.Message);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        SimpleLogger.Error($"[DaylightAnalysisService] Failed to analyze room '{selectedRoom.Number}': {ex.Message}");
                        // Any other failure is recorded against this room and the loop continues
                        // with the next cluster.
                        results.Add(RoomAnalysisResult.Failure(selectedRoom, ex.Message));
                    }
                }

                // === FINAL BATCH UPDATE ===
                SimpleLogger.Info("[DaylightAnalysisService] Updating 3D Viewer with all analyzed rooms...");
                // The viewer gets one batch update with every result, including failed and skipped
                // ones.
                _viewerService.UpdateViewerMultiRoom(results);

                overallStopwatch.Stop();
                var batchResult = new BatchAnalysisResult(results, overallStopwatch.Elapsed)
                {
                    DaylightStandard = AnalysisSettingsView.Instance?.CurrentSettings?.DaylightStandard ?? "SE",
                    TotalWarnings = SimpleLogger.GetCountByLevel(LogLevel.WARN),
                    TotalErrors = SimpleLogger.GetCountByLevel(LogLevel.ERROR) + SimpleLogger.GetCountByLevel(LogLevel.FATAL)
                };

                SentryService.Breadcrumb(
                    $"Batch analysis finished: {results.Count(r => r.Success)}/{uniqueRoomsToAnalyze.Count} succeeded ({overallStopwatch.Elapsed.TotalSeconds:F2}s)",
                    category: "analysis");
                SimpleLogger.Info($"[DaylightAnalysisService] === Batch analysis finished. {results.Count(r => r.Success)}/{uniqueRoomsToAnalyze.Count} cluster(s) succeeded. " +
                    $"Total time: {overallStopwatch.Elapsed.TotalSeconds:F2}s ===");

                return batchResult;
            }
            catch (AuthenticationRequiredException)
            {
                // Authentication errors are rethrown instead of being turned into a failed result,
                // so the caller can prompt the user to sign in.
                overallStopwatch.Stop();
                // Let the caller show a friendly "Sign in required" message.
                throw;
            }
            catch (ServerAuthorizationException)
            {
                overallStopwatch.Stop();
                throw;
            }
            catch (Exception ex)
            {
                // Everything else, including the validation errors above, becomes an empty result
                // with TotalErrors = 1.
                SimpleLogger.Fatal($"[DaylightAnalysisService] FATAL ERROR in batch analysis: {ex.Message}\n{ex.StackTrace}");
                overallStopwatch.Stop();
                return new BatchAnalysisResult(new List<RoomAnalysisResult>(), overallStopwatch.Elapsed) { TotalErrors = 1 };
            }
        }

        /// <summary>
        /// Removes rooms from the analysis queue that would only rebuild a cluster already covered
        /// by an earlier entry. The first selected room that belongs to a cluster becomes the
        /// cluster representative and is analyzed; all other selected rooms that resolve to the
        /// same cluster are dropped.
        /// </summary>
        private List<Room> DeduplicateByCluster(List<Room> selectedRooms, ProjectAnalysisContext context)
        {
            // This must use the same scope rule as ResolveCluster. Otherwise the cluster used as a
            // key could differ from the cluster that is actually analysed.
            bool extended = AnalysisSettingsView.Instance?.CurrentSettings?.ExtendedClusterDetection ?? false;
            // A null scope lets the search pass through rooms that were not selected.
            IReadOnlyCollection<Room> roomsInView = extended ? null : selectedRooms;

            // This set holds cluster keys, not room ids.
            var coveredRoomIds = new HashSet<string>();
            var uniqueRooms = new List<Room>();

            foreach (Room room in selectedRooms)
            {
                List<Room> cluster = _buildingAnalyzer.GetConnectedRoomCluster(
                    room,
                    context.RoomAdjacencyMap,
                    context.AllRooms,
                    roomsInView);

                // Sorting makes the key independent of the start room. For example, rooms 12, 7
                // and 30 give "7,12,30" whichever of them the search began from.
                string clusterKey = string.Join(",", cluster
                    .Select(r => GeometryUtils.GetElementIdNumericValue(r.Id))
                    .OrderBy(id => id));

                if (coveredRoomIds.Add(clusterKey))
                {
                    // First room of this cluster -> analyze it as the cluster representative.
                    uniqueRooms.Add(room);
                }
                else
                {
                    SimpleLogger.Info($"[DaylightAnalysisService] Skipping room '{room.Number}' – " +
                        $"cluster ({clusterKey}) already covered by a previously selected room.");
                }
            }

            if (uniqueRooms.Count < selectedRooms.Count)
            {
                SimpleLogger.Info($"[DaylightAnalysisService] Cluster de-duplication: " +
                    $"{selectedRooms.Count - uniqueRooms.Count} room(s) skipped, " +
                    $"{uniqueRooms.Count} unique cluster(s) will be analyzed.");
            }

            return uniqueRooms;
        }

        /// <summary>
        /// Helper method to analyze a single room using the shared context.
        /// </summary>
        private RoomAnalysisResult AnalyzeSingleRoomWithContext(
            Document doc,
            Room selectedRoom,
            View3D view3d,
            ProjectAnalysisContext context,
            string outputFolder,
            List<Room> clusterScopeRooms)
        {
            var (roomCluster, cluster, clusterError) = ResolveCluster(selectedRoom, context, clusterScopeRooms);
            if (clusterError != null)
            {
                // A cancelled or failed merge returns a result with no RoomData or payload, so
                // nothing is shown for it in the viewer.
                return new RoomAnalysisResult
                {
                    RoomNumber = selectedRoom.Number,
                    RoomName = selectedRoom.Name,
                    Success = false,
                    ErrorMessage = clusterError
                };
            }

            // Openings from every room in the cluster are collected, so they all feed one merged
            // analysis.
            var (clusterWindowElements, clusterDoorElements) = CollectClusterElements(doc, roomCluster, context);

            // 2. Analyze room geometry
            RoomData roomData = AnalyzeRoomGeometry(cluster, selectedRoom, context, view3d);

            // 3. Analyze windows
            List<WindowData> windows = AnalyzeWindows(clusterWindowElements, roomData, view3d, context, roomCluster);

            // 4. Analyze doors
            List<DoorData> doors = AnalyzeDoors(clusterDoorElements, view3d, roomCluster, context);

            // 4.5: SKIP ROOMS WITHOUT EXPORTABLE OPENINGS
            // Count only windows/doors that actually have valid sill geometry
            // (the export path filters out shells without silhouette corners).
            int exportableWindows = windows.Count(IsExportableWindow);
            int exportableDoors = doors.Count(IsExportableDoor);

            if (exportableWindows == 0 && exportableDoors == 0)
            {
                SimpleLogger.Warn(WarningCode.W1205_NoOpeningsFound,
                    $"Room '{roomData.RoomNumber}' ({roomData.RoomName}): " +
                    $"No exportable openings (windows={windows.Count}, doors={doors.Count} " +
                    $"in collection; 0 with valid geometry). Skipping room.");
                
                // Create a temporary payload just so the room appears in the 3D Viewer
                GeometryPayload tempPayload = _viewerService.BuildFootprintOnlyPayload(roomData);
                
                // No API call is made. The footprint payload only keeps the room visible in the
                // viewer.
                return RoomAnalysisResult.SkippedResult(selectedRoom, "No opening elements found or filtered out.", tempPayload);
            }

            // 5. Build export data
            (DaylightResult daylightResult, GeometryPayload payload) = ExportToApi(roomData, windows, doors, context, outputFolder);

            // 6. Visualize AVF heatmap results
            VisualizeRoomResult(doc, view3d, roomData, daylightResult);

            return new RoomAnalysisResult
            {
                RoomNumber = roomData.RoomNumber,
                RoomName = roomData.RoomName,
                RoomData = roomData,
                DaylightResult = daylightResult,
                ViewerPayload = payload,
                Success = daylightResult != null
            };
        }

        /// <summary>
        /// Resolves the room cluster (separation-line connected rooms) for the selected room.
        /// </summary>
        private (List<Room> roomCluster, RoomCluster geometryCluster, string clusterError) ResolveCluster(
            Room selectedRoom,
            ProjectAnalysisContext context,
            List<Room> clusterScopeRooms)
        {
            bool extended = AnalysisSettingsView.Instance?.CurrentSettings?.ExtendedClusterDetection ?? false;
            IReadOnlyCollection<Room> roomsInView = extended ? null : clusterScopeRooms;
            SimpleLogger.Debug($"[DaylightAnalysisService] Detecting room cluster via separation lines (ExtendedClusterDetection={extended})...");
            List<Room> roomCluster = _buildingAnalyzer.GetConnectedRoomCluster(
                selectedRoom,
                context.RoomAdjacencyMap,
                context.AllRooms,
                roomsInView);

            RoomCluster cluster = null;
            // A single-room cluster skips both the confirmation and the merge, and cluster stays
            // null.
            if (roomCluster.Count > 1)
            {
                string roomNumbers = string.Join(", ", roomCluster.Select(r => r.Number));
                SimpleLogger.Info($"[DaylightAnalysisService] Room '{selectedRoom.Number}' is connected to {roomCluster.Count - 1} " +
                               $"other room(s) via separation lines. Cluster rooms: {roomNumbers}. Analyzing as unified cluster.");

                // Confirmation for very large clusters (e.g. open-floor-plan offices linked together
                // via separation lines). The user may cancel the analysis of this cluster
                // so they can verify their doors/space separators.
                if (roomCluster.Count > 5 && _clusterConfirmation != null)
                {
                    if (!_clusterConfirmation(roomCluster.Count, roomNumbers))
                    {
                        SimpleLogger.Info("[DaylightAnalysisService] Analysis cancelled by user due to cluster size warning.");
                        return (roomCluster, null, "Cancelled by user (cluster size warning).");
                    }
                }

                // Merge all room geometries into a unified cluster for analysis.
                // ENFORCE CLUSTER INTEGRITY: Do NOT fall back to individual rooms if merge fails,
                // as this would produce incorrect results (decals on interior walls, missing windows).
                cluster = _geometryMerger.CreateCluster(roomCluster, selectedRoom);
                if (cluster == null)
                {
                    SimpleLogger.Error($"[DaylightAnalysisService] Cluster creation failed for room '{selectedRoom.Number}'.");
                    return (roomCluster, null, "Cluster geometry merge failed - cannot analyze room with incomplete geometry.");
                }
            }

            return (roomCluster, cluster, null);
        }

        /// <summary>
        /// Collects window and door elements for the cluster via cache or spatial filter.
        /// </summary>
        private (List<Element> windows, List<Element> doors) CollectClusterElements(
            Document doc,
            List<Room> clusterRooms,
            ProjectAnalysisContext context)
        {
            var windows = new List<Element>();
            var doors = new List<Element>();

            IEnumerable<Element> elementsInCluster;
            // The cache path reads the elements per room from the shared context. The other path
            // queries the document with a spatial filter.
            if (context.UseGlobalCache)
            {
                SimpleLogger.Debug("[DaylightAnalysisService] Using Strategy A (Cache) for element collection...");
                elementsInCluster = clusterRooms.SelectMany(room => context.GetCachedElementsForRoom(room));
            }
            else
            {
                SimpleLogger.Debug("[DaylightAnalysisService] Using Strategy B (Spatial Filter) for element collection...");
                elementsInCluster = _collector.GetElementsForRoomsWithSpatialFilter(doc, clusterRooms);
            }

            foreach (Element el in elementsInCluster)
            {
                // Only the window and door categories are kept. Other elements returned for the
                // rooms are discarded.
                if (GeometryUtils.IsCategory(el, BuiltInCategory.OST_Windows))
                {
                    windows.Add(el);
                }
                else if (GeometryUtils.IsCategory(el, BuiltInCategory.OST_Doors))
                {
                    doors.Add(el);
                }
            }

            SimpleLogger.Debug($"[DaylightAnalysisService] Collected {windows.Count} windows and {doors.Count} doors " +
                               $"from {clusterRooms.Count} room(s).");

            return (windows, doors);
        }

        /// <summary>
        /// Analyzes the room geometry (cluster or single room).
        /// </summary>
        private RoomData AnalyzeRoomGeometry(RoomCluster cluster, Room selectedRoom, ProjectAnalysisContext context, View3D view3d)
        {
            SimpleLogger.Debug("[DaylightAnalysisService] Analyzing room geometry...");
            // A cluster that turns out to hold a single room is analysed as that room.
            if (cluster != null && !cluster.IsSingleRoom)
            {
                return _roomAnalyzer.AnalyzeRoomCluster(cluster,
                    context.AllRoofs, context.AllFloors,
                    context.GroundLevel,
                    view3d,
                    context.RoomAdjacencyMap);
            }

            return _roomAnalyzer.AnalyzeRoom(selectedRoom,
                context.AllRoofs, context.AllFloors,
                context.GroundLevel,
                view3d,
                context.RoomAdjacencyMap);
        }

        /// <summary>
        /// Exports room simulation to the API and returns the daylight result + viewer payload.
        /// </summary>
        private (DaylightResult daylightResult, GeometryPayload payload) ExportToApi(
            RoomData roomData,
            List<WindowData> windows,
            List<DoorData> doors,
            ProjectAnalysisContext context,
            string outputFolder)
        {
            SimpleLogger.Info("[DaylightAnalysisService] Starting API request export...");

            try
            {
                // === Visibility Filter (internal walls) ===
                // Pre-filter the internal wall solids against this room's bounding box and nearby
                // openings. The unfiltered list from the shared context is intentionally not
                // handed to ExportRoomSimulation.
                List<Solid> filteredInternalSolids = WallVisibilityFilter.Filter(
                    context.InternalWallSolids,
                    roomData.BoundingBox,
                    windows,
                    doors,
                    9.843);

                // The capacity is preset to the combined count. The order is external context,
                // internal context, then filtered walls.
                var contextGeometry = new List<Solid>(
                    context.ExternalContextGeometry.Count +
                    context.InternalContextGeometry.Count +
                    filteredInternalSolids.Count);
                contextGeometry.AddRange(context.ExternalContextGeometry);
                contextGeometry.AddRange(context.InternalContextGeometry);
                contextGeometry.AddRange(filteredInternalSolids);

                SimpleLogger.Info("[DaylightAnalysisService] Sending /run request to API server...");
                (ApiResponseRun serverResponse, DaylightResult daylightResult, GeometryPayload payload) =
                    _apiManager.ExportRoomSimulation(roomData, windows, doors, contextGeometry, outputFolder);

                return (daylightResult, payload);
            }
            catch (AuthenticationRequiredException)
            {
                // Propagate so the batch loop aborts.
                throw;
            }
            catch (ServerAuthorizationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[DaylightAnalysisService] API export failed for room '{roomData.RoomNumber}': {ex.Message}");
                // Returning (null, null) gives Success = false and a W2501 warning during
                // visualisation.
                return (null, null);
            }
        }

        /// <summary>
        /// Visualizes daylight results for the current room (AVF debug-data only).
        /// </summary>
        private void VisualizeRoomResult(Document doc, View3D view3d, RoomData roomData, DaylightResult daylightResult)
        {
            // The AVF heatmap can be slow on large models, so it only runs when enabled in the settings.
            bool avfEnabled = AnalysisSettingsView.Instance?.CurrentSettings?.EnableAVF ?? false;

            // A result with no valid pixels is treated the same as no result.
            if (daylightResult != null && daylightResult.ValidPixelCount > 0)
            {
                LogDaylightStatistics(daylightResult);

                if (avfEnabled)
                {
                    SimpleLogger.Info("[DaylightAnalysisService] Running daylight heatmap visualization...");
                    _heatmapVisualizer.VisualizeResult(doc, view3d, roomData, daylightResult);
                }
                else
                {
                    SimpleLogger.Debug("[DaylightAnalysisService] AVF heatmap disabled by user setting. Skipping visualization.");
                }
                return;
            }

            SimpleLogger.Warn(WarningCode.W2501_NoDaylightResult,
                $"Room '{roomData.RoomNumber}': No daylight result.");

            // Remove visibility from stale heatmap elements so previously visible data doesn't remain if AVF is enabled
            if (avfEnabled)
            {
                // Stale data is cleared only when AVF is enabled, since nothing was drawn
                // otherwise.
                DaylightHeatmapVisualizer.ClearAvfDebugData(doc, view3d);
            }
        }

        /// <summary>
        /// Analyzes windows from the element list
        /// </summary>
        private List<WindowData> AnalyzeWindows(List<Element> windowElements, RoomData roomData, View3D view3d, ProjectAnalysisContext context, List<Room> roomCluster)
        {
            var windows = new List<WindowData>();

            SimpleLogger.Info($"[DaylightAnalysisService] Number of windows in cluster: {windowElements.Count}");

            foreach (Element el in windowElements)
            {
                try
                {
                    if (el is FamilyInstance fi)
                    {
                        WindowData windowData = _windowAnalyzer.AnalyzeWindow(fi, roomData, view3d, context, roomCluster);
                        // Rejected candidates are logged at info level, not treated as failures.
                        if (windowData.IsValidCandidate)
                            windows.Add(windowData);
                        else
                            SimpleLogger.Info($"[DaylightAnalysisService] Window {windowData.WindowId} excluded from export: {windowData.FilterRejectReason}");
                    }
                    else
                    {
                        SimpleLogger.Warn($"[DaylightAnalysisService] Element {el.Id} is not a FamilyInstance. Skipping.");
                    }
                }
                catch (Exception ex)
                {
                    SimpleLogger.Error($"[DaylightAnalysisService] Failed to analyze window (ID: {el.Id}): {ex.Message}. Skipping.");
                }
            }

            // W2502 also fires when every window was merely rejected as a candidate, not only when
            // they threw.
            if (windows.Count == 0 && windowElements.Count > 0)
            {
                SimpleLogger.Warn(WarningCode.W2502_AllElementsFailed,
                    "[DaylightAnalysisService] All windows in the cluster failed analysis.");
            }

            return windows;
        }

        /// <summary>
        /// Analyzes doors from the element list
        /// </summary>
        private List<DoorData> AnalyzeDoors(List<Element> doorElements, View3D view3d, List<Room> roomCluster, ProjectAnalysisContext context)
        {
            var doors = new List<DoorData>();

            SimpleLogger.Info($"[DaylightAnalysisService] Number of doors in cluster: {doorElements.Count}");

            foreach (Element el in doorElements)
            {
                try
                {
                    // Doors are passed as plain Elements, with no FamilyInstance check as there is
                    // for windows.
                    DoorData doorData = _doorAnalyzer.AnalyzeDoor(el, view3d, roomCluster, context);
                    if (doorData.IsValidCandidate)
                        doors.Add(doorData);
                    else
                        SimpleLogger.Info($"[DaylightAnalysisService] Door {doorData.DoorId} excluded from export: {doorData.FilterRejectReason}");
                }
                catch (Exception ex)
                {
                    SimpleLogger.Error($"[DaylightAnalysisService] Failed to analyze door (ID: {el.Id}): {ex.Message}. Skipping.");
                }
            }

            SimpleLogger.Info($"[DaylightAnalysisService] Door analysis finished. Valid candidates for export: {doors.Count}");
            return doors;
        }

        /// <summary>
        /// True when a window has valid sill geometry the JSON exporter can translate into
        /// silhouette corners. Used to decide whether a room has any openings to send to the API.
        /// </summary>
        private static bool IsExportableWindow(WindowData w)
        {
            // IsValidCandidate is not checked, because AnalyzeWindows only keeps valid candidates.
            return w != null
                && w.SillExtendedCorner1 != null
                && w.SillExtendedCorner2 != null;
        }

        /// <summary>
        /// True when a door survived analysis AND has valid sill geometry.
        /// </summary>
        private static bool IsExportableDoor(DoorData d)
        {
            return d != null
                && d.IsValidCandidate
                && d.SillExtendedCorner1 != null
                && d.SillExtendedCorner2 != null;
        }

        #region Validation and Logging

        private static void ValidateInputs(List<Room> rooms, View3D view3d)
        {
            // A null or empty list is rejected before any document work is done.
            if (rooms == null || !rooms.Any())
                throw new ArgumentException("No rooms selected for analysis.", nameof(rooms));

            if (view3d == null)
                throw new ArgumentNullException(
                    nameof(view3d), 
                    "No 3D view provided for analysis.");

            foreach (var room in rooms)
            {
                if (room == null)
                    throw new ArgumentNullException(nameof(rooms), "Room list contains null entry.");

                // Redundant rooms and unplaced rooms have no positive area
                if (room.Area <= 0.0)
                {
                    throw new InvalidOperationException(
                        $"Room '{room.Name}' (ID: {room.Id}) has no area. " +
                        "It might be unplaced or redundant.");
                }
            }
        }

        private static void LogAnalysisSettings()
        {
            if (AnalysisSettingsView.Instance != null)
            {
                // This logs the settings object's string form.
                SimpleLogger.Info($"[DaylightAnalysisService] Analysis Settings: {AnalysisSettingsView.Instance.CurrentSettings}");
            }
            else
            {
                SimpleLogger.Warn(WarningCode.W4002_ViewNotInitialized,
                    "[DaylightAnalysisService] Analysis Settings View not initialized");
            }
        }

        private static void LogDaylightStatistics(DaylightResult daylightResult)
        {
            SimpleLogger.Info($"[DaylightAnalysisService] --- Daylight Statistics ---");
            SimpleLogger.Info($"[DaylightAnalysisService]   Analyzed Area: {daylightResult.AnalyzedArea_m2:F2} m²");
            SimpleLogger.Info($"[DaylightAnalysisService]   DF Range: {daylightResult.MinDF:F2} - {daylightResult.MaxDF:F2}");
            SimpleLogger.Info($"[DaylightAnalysisService]   Average DF: {daylightResult.AverageDF:F2}");
            SimpleLogger.Info($"[DaylightAnalysisService]   Compliant Area (DF >= 1): {daylightResult.CompliantArea_m2:F2} m²");
            SimpleLogger.Info($"[DaylightAnalysisService]   Compliance: {daylightResult.CompliancePercentage:F1}% (Threshold: {DaylightResult.ComplianceThreshold}%)");
            SimpleLogger.Info($"[DaylightAnalysisService]   >>> VERDICT: {(daylightResult.IsCompliant ? "COMPLIANT ✓" : "NOT COMPLIANT ✗")} <<<");
        }

        #endregion
    }
}
