/*
 * Turns a Revit door instance into a DoorData record. It first filters the element, then gets
 * per-type glass and dimension data, either from the ProjectAnalysisContext cache or by computing
 * it for the first door of that type. It then places that type data in world space for the
 * specific instance, measures wall depth at the door, builds inner and outer projected corner
 * boxes and grades confidence. Both type-level successes and rejects are stored in the context by
 * type id, so later doors of the same type skip the scanning work. Transform, outward vector and
 * wall scan run for each instance. AnalyzeDoor is the only public entry; it catches exceptions and
 * returns a partly filled record marked Failed instead of throwing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Core.Door;
using LUX.Core.Window;
using LUX.Models;
using LUX.Utils;

namespace LUX.Core;

/// <summary>
/// Analyzes a FamilyInstance element against <see cref="DoorFilter"/>,
/// producing a fully populated <see cref="DoorData"/> record.
/// 
/// Pipeline per door:
///   1. Retrieve or compute cached type data:
///      a. <see cref="GeometryScanner"/>  — local OBB dimensions and sill Z
///      b. <see cref="GlassEngine"/>      — glass panel geometry
///      c. <see cref="DoorGlassVector"/>  — dominant outward normal (local space)
///      d. <see cref="AreaCalculator"/>   — net glass area and corrected reference area
///   2. Apply transform to derive world-space geometry for this instance.
///   3. <see cref="WallScanner"/>        — wall depth along the outward normal
///   4. <see cref="WallDepthFallback"/>  — host-wall fallback if raycast fails
///   5. Compute projected corner boxes for inner/outer uncertainty zones.
/// </summary>
public class DoorAnalyzer
{
    /// <summary>
    /// Created once per analyzer and reused for every door it analyzes, whereas the geometry
    /// scanner and wall scanner are created fresh on each call.
    /// </summary>
    private readonly GlassEngine    _glassEngine;
    private readonly AreaCalculator _areaCalculator;

    public DoorAnalyzer()
    {
        _glassEngine    = new GlassEngine();
        _areaCalculator = new AreaCalculator();
    }

    // ── Main entry point ──────────────────────────────────────────────────────

    /// <summary>
    /// Analyzes a door element and returns a fully populated <see cref="DoorData"/>.
    /// Elements that fail <see cref="DoorFilter.IsValidCandidate"/> are returned
    /// with a reject reason.
    /// </summary>
    public DoorData AnalyzeDoor(
        Element element,
        View3D view3d,
        IReadOnlyList<Room> roomCluster,
        ProjectAnalysisContext context)
    {
        // A null element gets InvalidElementId and then falls into the not-a-FamilyInstance branch
        // below, because a null reference never matches the type pattern.
        var doorData = new DoorData(element?.Id ?? ElementId.InvalidElementId);

        try
        {
            if (element is not FamilyInstance doorInstance)
            {
                // This early exit does not set AnalysisConfidence, so the record keeps whatever
                // DoorData starts with.
                doorData.FilterRejectReason   = "Not a FamilyInstance.";
                doorData.IsValidCandidate  = false;
                return doorData;
            }

            SimpleLogger.Info($"[DoorAnalyzer] --- STARTING DOOR ANALYSIS [Door {doorInstance.Id}] ---");

            // --- DOOR FILTER ---
            var filterResult = DoorFilter.IsValidCandidate(doorInstance);
            // Filter rejects get NotApplicable, while cached, computed and runtime failures
            // further down get Failed, so the two outcomes stay distinguishable in the record.
            if (!filterResult.IsValid)
            {
                doorData.FilterRejectReason = filterResult.RejectReason ?? string.Empty;
                doorData.IsValidCandidate   = false;
                doorData.AnalysisConfidence = AnalysisConfidenceLevel.NotApplicable;
                return doorData;
            }

            // --- TYPE CACHE ---
            var typeId = element.GetTypeId();
            // The cache is keyed by the element's type id, so every instance of one door type
            // shares the data computed from whichever instance of that type is analyzed first.
            var typeData = context.GetCachedDoorType(typeId);

            if (typeData != null)
            {
                SimpleLogger.Debug($"[DoorAnalyzer] Cache HIT for type {typeId}");
            }
            else
            {
                // Check if already failed
                if (context.IsDoorTypeRejected(typeId, out string cachedReason))
                {
                    // A type that was rejected before is returned at once with its stored reason,
                    // so its geometry and glass scans are not repeated for each further instance.
                    SimpleLogger.Debug($"[DoorAnalyzer] Cached REJECT for type {typeId}: {cachedReason}");
                    doorData.IsValidCandidate   = false;
                    doorData.FilterRejectReason = cachedReason;
                    doorData.AnalysisConfidence = AnalysisConfidenceLevel.Failed;
                    return doorData;
                }

                // Compute type data
                SimpleLogger.Debug($"[DoorAnalyzer] Cache MISS for type {typeId} — computing...");
                // On a miss this call both computes and writes the cache, registering either the
                // type data or a reject reason, so later doors of the type take one of the two
                // branches above.
                var result = ComputeAndCacheDoorTypeData(doorInstance, context);
                if (!result.IsSuccess)
                {
                    // Surface the specific rejection reason (no glass, failed scan) so the UI
                    // can tell them apart, as later doors of this type get it from the cache.
                    doorData.IsValidCandidate   = false;
                    doorData.FilterRejectReason = result.RejectReason;
                    doorData.AnalysisConfidence = AnalysisConfidenceLevel.Failed;
                    return doorData;
                }
                // Succeeded always sets TypeData, so typeData is non-null from here on.
                typeData = result.TypeData;
            }

            // --- APPLY TYPE DATA ---
            ApplyTypeDataToDoor(typeData, doorInstance, doorData, roomCluster);

            // --- INSTANCE-SPECIFIC WALL SCAN ---
            var wallDepthStatus = RunDoorInstanceAnalysis(doorData, doorInstance, view3d);

            // --- VISUALISATION ---
            OpeningVisualizationHelper.Visualize(view3d, doorData, doorInstance, typeData);

            // --- CONFIDENCE ---
            doorData.AnalysisConfidence = DetermineConfidence(typeData, wallDepthStatus);

            // This log line is only reached on the normal path; every rejection above returns
            // before it.
            SimpleLogger.Info($"[DoorAnalyzer] Analysis complete for door {doorInstance.Id}. Confidence: {doorData.AnalysisConfidence}");
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[DoorAnalyzer] Error analyzing door {element?.Id}: {ex.Message}");
            // Fields already filled before the exception stay in the returned record; only
            // confidence is forced to Failed, and IsValidCandidate is left unchanged.
            doorData.AnalysisConfidence = AnalysisConfidenceLevel.Failed;
        }

        return doorData;
    }

    // ── Type-level computation ────────────────────────────────────────────────

    /// <summary>
    /// Runs geometry scan, glass engine, vector analysis and area calculation,
    /// then stores the result in the cache. Returns a <see cref="DoorTypeComputeResult"/>
    /// carrying status and reject reason on any hard failure.
    /// </summary>
    private DoorTypeComputeResult ComputeAndCacheDoorTypeData(FamilyInstance doorInstance,
                                                              ProjectAnalysisContext context)
    {
        // Used as the cache key for both the reject registration and the stored type data.
        var doorType = doorInstance.GetTypeId();

        // Phase 1: Geometry scan
        SimpleLogger.Info($"[DoorAnalyzer] [GeometryScanner] Starting scan for door {doorInstance.Id}...");
        var geometryScanner = new GeometryScanner();
        var geoData         = geometryScanner.ScanDimensions(doorInstance, false);

        // Each hard failure registers the reject in the context before returning, which is what
        // feeds the cached-reject branch in AnalyzeDoor.
        if (!geoData.IsValid)
        {
            SimpleLogger.Warn(WarningCode.W2002_InvalidGeometryScan,
                $"[DoorAnalyzer] Door {doorInstance.Id}: geometry scan returned no valid points.");
            context.RegisterRejectedDoorType(doorType, "Geometry scan failed.");
            return DoorTypeComputeResult.Failed(DoorTypeComputeStatus.InvalidGeometry,
                                               "Geometry scan failed.");
        }

        SimpleLogger.Info($"[DoorAnalyzer] [GeometryScanner] Result -> TrueWidth: {geoData.TrueWidth:F4} ft, TrueHeight: {geoData.TrueHeight:F4} ft, GlobalSillZ: {geoData.GlobalSillZ:F4} ft");

        // Phase 2: Glass engine
        SimpleLogger.Info($"[DoorAnalyzer] [GlassEngine] Starting analysis for door {doorInstance.Id}...");
        // The glass search is bounded by the local tight box from the geometry scan, so phase 1
        // must succeed and run first.
        var glassCandidates = _glassEngine.GetGlassGeometry(
            doorInstance,
            doorInstance.Document,
            geoData.LocalTightBox);

        if (!glassCandidates.Any())
        {
            SimpleLogger.Warn(WarningCode.W2003_NoGlassFound,
                $"[DoorAnalyzer] Door {doorInstance.Id}: no glass candidates found, skipping.");
            context.RegisterRejectedDoorType(doorType, "No glass geometry found.");
            // Doors with no glass are treated as a type-level failure with status NoGlass,
            // separate from InvalidGeometry, so the reason text differs in the UI.
            return DoorTypeComputeResult.Failed(DoorTypeComputeStatus.NoGlass, "No glass geometry found.");
        }

        SimpleLogger.Info($"[DoorAnalyzer] [GlassEngine] Found {glassCandidates.Count} candidates.");
        foreach (var c in glassCandidates)
        {
            string type = c.IsHeuristic ? "Heuristic" : "Explicit";
            SimpleLogger.Debug($"[DoorAnalyzer]    -> Candidate: Type={type}, Thickness={c.Thickness:F4} ft, MatID={c.SourceId}");
        }

        // Phase 3: Local dominant normal
        var localOutwardVector = DoorGlassVector.GetDominantNormalLocal(glassCandidates);
        // The dominant normal is kept in family-local space so that each instance can later
        // re-orient it with its own transform.
        SimpleLogger.Info($"[DoorAnalyzer] [DoorGlassVector] Local dominant normal: {localOutwardVector}");

        // Phase 4: Area calculation
        SimpleLogger.Info($"[DoorAnalyzer] [AreaCalculator] Starting area calculation for door {doorInstance.Id}...");
        var totalTransform = doorInstance.GetTotalTransform();
        var invTransform   = totalTransform.Inverse;
        // The world direction and inverse transform come from the instance that triggered the
        // computation; the resulting areas are then reused by every instance of the type.
        var orientedDir    = totalTransform.OfVector(localOutwardVector).Normalize();

        var calcResult = _areaCalculator.Calculate(glassCandidates, geoData.LocalTightBox, orientedDir, invTransform);
        SimpleLogger.Info($"[DoorAnalyzer] [AreaCalculator] NetGlassArea: {calcResult.NetGlassArea:F4} sq ft, RefArea: {calcResult.CorrectedRefArea:F4} sq ft");

        // Phase 5: Store in cache
        var newTypeData = new CachedOpeningTypeData
        {
            LocalTightBox            = geoData.LocalTightBox,
            TrueWidth                = geoData.TrueWidth,
            TrueHeight               = geoData.TrueHeight,
            LocalOutwardVector       = localOutwardVector,
            NetGlassArea             = calcResult.NetGlassArea,
            CorrectedReferenceArea   = calcResult.CorrectedRefArea,
            VisualizationLoops       = calcResult.VisualizationLoops,
            LocalVisualizationSolid  = calcResult.VisualizationSolid,
            AreaCalculationLog       = calcResult.LogMessage,
            UsesHeuristics           = glassCandidates.Any(c => c.IsHeuristic),
            HasReferenceCorrection   = calcResult.IsReferenceCorrected
        };

        // Only a successful computation is stored here; failures were registered as rejects above.
        context.StoreDoorTypeCache(doorType, newTypeData);
        SimpleLogger.Info($"[DoorAnalyzer] Cached type data for type {doorType}.");

        return DoorTypeComputeResult.Succeeded(newTypeData);
    }

    // ── Apply cached data to instance ─────────────────────────────────────────

    private static void ApplyTypeDataToDoor(CachedOpeningTypeData typeData,
                                            FamilyInstance doorInstance,
                                            DoorData doorData,
                                            IReadOnlyList<Room> roomCluster)
    {
        // Everything in the cached type data is in local family space; this transform maps it to
        // this instance's world position.
        var transform = doorInstance.GetTotalTransform();

        // Dimensions (always from OBB)
        doorData.TrueWidth  = typeData.TrueWidth;
        // Width and height come straight from the oriented box dimensions of the type, not from
        // instance parameters.
        doorData.DoorWidth  = typeData.TrueWidth;   // Backward-compat alias
        doorData.DoorHeight = typeData.TrueHeight;

        // Glass and reference area
        doorData.NetGlassArea            = typeData.NetGlassArea;
        doorData.CorrectedReferenceArea  = typeData.CorrectedReferenceArea;
        doorData.VisualizationLoops      = typeData.VisualizationLoops;
        // The 0.001 sq ft floor avoids dividing by zero or by a degenerate area. For example, 6 sq
        // ft of glass over 20 sq ft of reference area gives 0.30, while a reference area of 0.0005
        // gives 0.
        doorData.GlazingRatio            = typeData.CorrectedReferenceArea > 0.001
            ? typeData.NetGlassArea / typeData.CorrectedReferenceArea
            : 0.0;

        // Expose geometry correction log
        if (!string.IsNullOrEmpty(typeData.AreaCalculationLog))
        {
            // Because the log lives in the cached type data, this W2504 warning is logged again
            // for every instance of a corrected type.
            doorData.AreaCalculationLog = typeData.AreaCalculationLog;
            SimpleLogger.Warn(WarningCode.W2504_GeometryCorrectionApplied,
                $"[DoorAnalyzer] AreaCalculationLog: {typeData.AreaCalculationLog}");
        }

        // Center point
        var localCenter = (typeData.LocalTightBox.Min + typeData.LocalTightBox.Max) / 2.0;
        // The center is the midpoint of the local box mapped to world space. For example, Min
        // (0,0,0) and Max (0.9,0.2,2.1) give the local point (0.45,0.1,1.05) before the transform.
        doorData.CenterPoint = transform.OfPoint(localCenter);

        // Sill Z (from local OBB)
        var localSill = new XYZ(0, 0, typeData.LocalTightBox.Min.Z);
        // Only the world Z of the local bottom face is kept, so local X and Y are set to zero. For
        // a transform that only rotates about Z, the result equals Min.Z plus the instance
        // origin's Z.
        doorData.GlobalSillZ = transform.OfPoint(localSill).Z;

        // Outward vector via DoorGlassVector
        doorData.OutwardVector = DoorGlassVector.DetermineOutwardVectorFromLocalAxis(
            typeData.LocalOutwardVector,
            doorInstance,
            doorData.CenterPoint,
            roomCluster);

        // The outward vector is resolved from the cached local axis together with this instance,
        // its world center and the surrounding rooms, so mirrored or rotated instances can differ.
        SimpleLogger.Info($"[DoorAnalyzer] OutwardVector: {doorData.OutwardVector}, GlazingRatio: {doorData.GlazingRatio:P2}");
    }

    // ── Instance-specific analysis ────────────────────────────────────────────

    /// <summary>
    /// Runs wall scanner and computes projected corners.
    /// Separated from type caching so that every door in the model gets
    /// independent wall depth measurements.
    /// </summary>
    private static WallDepthScanStatus RunDoorInstanceAnalysis(DoorData doorData,
                                                               FamilyInstance doorInstance,
                                                               View3D view3d)
    {
        // If either value is missing, the method returns Failed, which DetermineConfidence turns
        // into Failed confidence. The projected boxes and sill corners are then left unset.
        if (doorData.CenterPoint == null || doorData.OutwardVector == null)
        {
            SimpleLogger.Warn(WarningCode.W2503_HostInfoMissing,
                $"[DoorAnalyzer] Door {doorData.DoorId}: Missing center point or outward vector for instance analysis.");
            return WallDepthScanStatus.Failed;
        }

        SimpleLogger.Info($"[DoorAnalyzer] [WallScanner] Starting wall depth scan for door {doorData.DoorId}...");
        var wallScanner = new WallScanner();
        // The host is passed as a Wall, or as null when it is not one; the fallback below receives
        // the untyped host instead.
        var wallResult  = wallScanner.GetWallDepth(
            doorData.CenterPoint,
            doorData.OutwardVector,
            doorInstance.Host as Wall,
            view3d);

        // The status starts as Verified and is downgraded to Estimated only when the host-wall
        // fallback supplies the depth.
        var scanStatus = WallDepthScanStatus.Verified;

        // Fallback: use host wall metadata when raycasting yields nothing
        if (!wallResult.Success)
        {
            SimpleLogger.Debug($"[DoorAnalyzer] Raycast failed for door {doorData.DoorId}. Trying host-wall fallback.");
            wallResult = WallDepthFallback.FromHostWall(
                doorInstance.Host,
                doorData.CenterPoint,
                doorData.OutwardVector);

            if (!wallResult.Success)
            {
                SimpleLogger.Warn(WarningCode.W2503_HostInfoMissing,
                    $"[DoorAnalyzer] Door {doorData.DoorId}: Failed to determine wall depth (all phases failed).");
                return WallDepthScanStatus.Failed;
            }

            scanStatus = WallDepthScanStatus.Estimated;

            // The depth is reported in centimetres: feet are converted to metres rounded to 3
            // places, then multiplied by 100. For example, 0.984 ft becomes 0.300 m, shown as 30.0
            // cm.
            SimpleLogger.Warn(WarningCode.W2510_WallDepthEstimated,
                $"Door {doorData.DoorId}: Wall depth estimated from host wall metadata " +
                $"({GeometryUtils.FeetToMeters(wallResult.TotalDepth, 3) * 100.0:F1} cm). " +
                $"Separate adjacent walls (e.g. Dämmwand) are not included.");
        }

        // TotalSillDepth comes from whichever source succeeded, either the raycast or the
        // host-wall fallback.
        doorData.TotalSillDepth = wallResult.TotalDepth;
        SimpleLogger.Info($"[DoorAnalyzer] [WallScanner] Depth: {wallResult.TotalDepth:F4} ft via {wallResult.Method}");

        // --- Projected corner boxes (uncertainty display) ---
        double outerDist = wallResult.FacadePoint != null
            ? (wallResult.FacadePoint - doorData.CenterPoint).DotProduct(doorData.OutwardVector)
            : wallResult.DistanceOut;
            
        // Both distances are projections onto the outward vector and are positive when the points
        // lie on their expected sides. For example, with center (0,0,0), outward (1,0,0), facade
        // point (0.2,0,0) and room point (-0.15,0,0), outer is 0.2 and inner is 0.15. When a point
        // is missing, the scanner's own DistanceOut or DistanceIn is used.
        double innerDist = wallResult.RoomPoint != null
            ? (doorData.CenterPoint - wallResult.RoomPoint).DotProduct(doorData.OutwardVector)
            : wallResult.DistanceIn;

        doorData.OuterProjectedPoints = GeometryUtils.CalculateProjectedCorners(
            doorData.CenterPoint,
            doorData.OutwardVector,
            outerDist,
            doorData.TrueWidth, doorData.DoorHeight);

        // Passing the negated inner distance places this box on the room side of the center,
        // opposite the outer box.
        doorData.InnerProjectedPoints = GeometryUtils.CalculateProjectedCorners(
            doorData.CenterPoint,
            doorData.OutwardVector,
            -innerDist,
            doorData.TrueWidth, doorData.DoorHeight);

        // The sill corners are assigned only when both boxes have at least four points, taking
        // outer index 0 and inner index 2. Otherwise the corners keep their previous values.
        if (doorData.OuterProjectedPoints.Count >= 4 && doorData.InnerProjectedPoints.Count >= 4)
        {
            doorData.SillExtendedCorner1 = doorData.OuterProjectedPoints[0];
            doorData.SillExtendedCorner2 = doorData.InnerProjectedPoints[2];

            SimpleLogger.Info($"[DoorAnalyzer] SillExtendedCorners (OBB): " +
                              $"C1=({doorData.SillExtendedCorner1.X:F2},{doorData.SillExtendedCorner1.Y:F2},{doorData.SillExtendedCorner1.Z:F2}), " +
                              $"C2=({doorData.SillExtendedCorner2.X:F2},{doorData.SillExtendedCorner2.Y:F2},{doorData.SillExtendedCorner2.Z:F2})");
        }

        return scanStatus;
    }

    /// <summary>
    /// Status for type-level computation; the two failure values map one-to-one to the reject
    /// reasons registered in the context.
    /// </summary>
    private enum DoorTypeComputeStatus
    {
        Success,
        NoGlass,
        InvalidGeometry
    }

    /// <summary>
    /// Carries either type data on success or a status and reason on failure. RejectReason defaults
    /// to empty, so callers never see null from a Succeeded result.
    /// </summary>
    private sealed class DoorTypeComputeResult
    {
        public DoorTypeComputeStatus Status { get; init; }
        public CachedOpeningTypeData? TypeData { get; init; }
        public string RejectReason { get; init; } = string.Empty;
        /// <summary>
        /// Success is determined by Status alone; Succeeded is the only factory that sets TypeData.
        /// </summary>
        public bool IsSuccess => Status == DoorTypeComputeStatus.Success;

        public static DoorTypeComputeResult Succeeded(CachedOpeningTypeData data)
            => new DoorTypeComputeResult
            {
                Status   = DoorTypeComputeStatus.Success,
                TypeData = data
            };

        public static DoorTypeComputeResult Failed(DoorTypeComputeStatus status, string reason)
            => new DoorTypeComputeResult
            {
                Status       = status,
                RejectReason = reason
            };
    }

    // ── Confidence ────────────────────────────────────────────────────────────

    private static AnalysisConfidenceLevel DetermineConfidence(
        CachedOpeningTypeData typeData,
        WallDepthScanStatus wallDepthStatus)
    {
        // Wall depth status takes priority, then glass quality. With verified depth and no
        // heuristics or reference correction the result is Verified. With verified depth but
        // heuristic glass the result is Estimated, and any failed depth gives Failed.
        if (wallDepthStatus == WallDepthScanStatus.Failed)
            return AnalysisConfidenceLevel.Failed;

        // Estimated wall depth → at most estimated regardless of glass quality
        if (wallDepthStatus == WallDepthScanStatus.Estimated)
            return AnalysisConfidenceLevel.Estimated;

        // A type reaches Verified only when none of its glass candidates were heuristic and the
        // area calculator applied no reference correction.
        if (!typeData.UsesHeuristics && !typeData.HasReferenceCorrection)
            return AnalysisConfidenceLevel.Verified;

        return AnalysisConfidenceLevel.Estimated;
    }
}
