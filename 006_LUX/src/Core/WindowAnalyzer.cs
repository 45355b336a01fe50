/*
 * Analyzes one Revit window instance: it checks the input, gets the window type's geometry either
 * from the cache in ProjectAnalysisContext or by computing it, places that data in world
 * coordinates for this instance, measures the wall depth and assigns a confidence level. Control
 * runs AnalyzeWindow → cache lookup or ComputeAndCacheTypeData → ApplyTypeDataToWindow →
 * RunInstanceAnalysis → DetermineConfidence → visualization. The order matters because
 * ApplyTypeDataToWindow sets CenterPoint and OutwardVector, and RunInstanceAnalysis stops with
 * Failed when either is missing. Every failure path inside AnalyzeWindow, including caught
 * exceptions, returns the WindowData with a confidence level instead of throwing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Core.Window;
using LUX.Models;
using LUX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Core
{
    /// <summary>
    /// Holds one GlassEngine and one AreaCalculator for all windows it analyzes, while
    /// GeometryScanner and WallScanner are created anew on each call.
    /// </summary>
    public class WindowAnalyzer
    {
        /// <summary>
        /// Used only when a window type misses the cache, so most instances never touch these
        /// engines.
        /// </summary>
        private readonly GlassEngine _glassEngine;
        private readonly AreaCalculator _areaCalculator;

        public WindowAnalyzer()
        {
            _glassEngine = new GlassEngine();
            _areaCalculator = new AreaCalculator();
        }

        /// <summary>
        /// Analysiert ein Fenster mit typ-basiertem Caching: Typanalyse (GlassEngine, GeometryScanner)
        /// wird nur einmal pro Fenstertyp durchgeführt. Die Instanz-Analyse (WallScanner) läuft bei jedem Fenster.
        /// </summary>
        public WindowData AnalyzeWindow(FamilyInstance window, RoomData roomData, View3D view3d, ProjectAnalysisContext context, IReadOnlyList<Room> roomCluster)
        {
            // Created before the try block so every exit, even with a null window, returns an
            // object; a null window gets InvalidElementId.
            var windowData = new WindowData(window?.Id ?? ElementId.InvalidElementId);

            try
            {
                if (window == null || roomData == null || view3d == null || context == null)
                {
                    SimpleLogger.Error($"[WindowAnalyzer] Invalid input for window {window?.Id}. Aborting.");
                    windowData.AnalysisConfidence = AnalysisConfidenceLevel.Failed;
                    return windowData;
                }

                // Elements of another category are marked NotApplicable, not Failed, so they count
                // as out of scope rather than as errors.
                if (!GeometryUtils.IsCategory(window, BuiltInCategory.OST_Windows))
                {
                    SimpleLogger.Warn(WarningCode.W2104_UnsupportedElementType, $"Element {window.Id} is not a Window (skipped).");
                    windowData.AnalysisConfidence = AnalysisConfidenceLevel.NotApplicable;
                    return windowData;
                }

                // Plausibilitäts-Filter
                var filterResult = WindowFilter.IsValidCandidate(window);
                if (!filterResult.IsValid)
                {
                    windowData.IsValidCandidate       = false;
                    // When the filter gives no reason, the result still records "Unknown" so the
                    // field is never null on rejection.
                    windowData.FilterRejectReason     = filterResult.RejectReason ?? "Unknown";
                    windowData.AnalysisConfidence     = AnalysisConfidenceLevel.NotApplicable;
                    return windowData;
                }

                SimpleLogger.Info($"[WindowAnalyzer] --- STARTING ANALYSIS [Window {window.Id}] ---");

                // ── SCHRITT 1: Typ-Analyse ──────────────────────────────────────────
                // Prüfen ob wir dieses Fenstertyp-Ergebnis bereits haben
                ElementId typeId = window.GetTypeId();
                // The cache is keyed by type id, so every instance of one type shares dimensions,
                // glass area and the local outward vector; null means the type has not been
                // computed yet.
                CachedOpeningTypeData typeData = context.GetCachedWindowType(typeId);

                if (typeData != null)
                {
                    SimpleLogger.Debug($"[WindowAnalyzer] Cache HIT for type {typeId}");
                }
                else
                {
                    SimpleLogger.Debug($"[WindowAnalyzer] Cache MISS for type {typeId} — computing...");
                    // A failed type computation returns before anything is stored, so the next
                    // instance of that type misses the cache and scans again.
                    typeData = ComputeAndCacheTypeData(window, context);

                    if (typeData == null)
                    {
                        SimpleLogger.Warn(WarningCode.W2002_InvalidGeometryScan, $"Window {window.Id}: Type analysis failed.");
                        windowData.AnalysisConfidence = AnalysisConfidenceLevel.Failed;
                        return windowData;
                    }
                }

                // ── SCHRITT 2: Ergebnisse aus Typ-Daten auf WindowData übertragen ──────
                ApplyTypeDataToWindow(typeData, window, windowData, roomCluster);

                // ── SCHRITT 3: Instanz-Analyse (WallScanner — pro Fenster) ──────────
                WallDepthScanStatus depthStatus = RunInstanceAnalysis(windowData, roomData, window, view3d);

                // ── SCHRITT 4: Konfidenz bestimmen + Visualisierung ──────────────────
                windowData.AnalysisConfidence = DetermineConfidence(typeData, depthStatus);

                // Runs after the confidence is set, so it also runs for windows whose depth scan
                // came back Failed.
                OpeningVisualizationHelper.Visualize(view3d, windowData, window, typeData);

                SimpleLogger.Info($"[WindowAnalyzer] Analysis complete for window {window.Id}. Confidence: {windowData.AnalysisConfidence}");
                return windowData;
            }
            catch (Exception ex)
            {
                // Any exception, visualization included, ends as Failed; values already written to
                // windowData before the throw stay in it.
                SimpleLogger.Error($"[WindowAnalyzer] Unexpected error analyzing window {window?.Id}: {ex.Message}");
                SimpleLogger.Debug($"[WindowAnalyzer] Stack trace: {ex.StackTrace}");
                windowData.AnalysisConfidence = AnalysisConfidenceLevel.Failed;
                return windowData;
            }
        }

        /// <summary>
        /// Führt GeometryScanner + GlassEngine + AreaCalculator aus und speichert das Ergebnis
        /// im ProjectAnalysisContext-Cache.
        /// </summary>
        private CachedOpeningTypeData ComputeAndCacheTypeData(FamilyInstance window, ProjectAnalysisContext context)
        {
            SimpleLogger.Info($"[WindowAnalyzer] [GeometryScanner] Starting scan for window {window.Id}...");
            var geometryScanner = new GeometryScanner();
            // The minimum-dimension check is turned off here, so small windows still produce a
            // valid scan.
            var scanResult = geometryScanner.ScanDimensions(window, applyMinDimensionCheck: false);

            if (!scanResult.IsValid)
            {
                SimpleLogger.Warn(WarningCode.W2002_InvalidGeometryScan, $"Window {window.Id}: ScanResult invalid.");
                return null;
            }
            SimpleLogger.Info($"[WindowAnalyzer] [GeometryScanner] Result -> TrueWidth: {scanResult.TrueWidth:F4} ft, TrueHeight: {scanResult.TrueHeight:F4} ft");

            SimpleLogger.Info($"[WindowAnalyzer] [GlassEngine] Starting analysis for window {window.Id}...");
            // Glass is searched inside the scan's local tight box, in the family's own
            // coordinates.
            List<GlassCandidate> glassCandidates = _glassEngine.GetGlassGeometry(window, window.Document, scanResult.LocalTightBox);
            SimpleLogger.Info($"[WindowAnalyzer] [GlassEngine] Found {glassCandidates.Count} candidates.");

            foreach (var c in glassCandidates)
            {
                string type = c.IsHeuristic ? "Heuristic" : "Explicit";
                double vol = c.TransformedSolid?.Volume ?? 0;
                SimpleLogger.Info($"[WindowAnalyzer]    -> Candidate: Type={type}, Thickness={c.Thickness:F4} ft, Vol={vol:F6}, MatID={c.SourceId}");
            }

            // Only candidates with a transformed solid feed the dominant normal; the result stays
            // local and is cached so each instance can transform it.
            XYZ localNormal = GeometryUtils.GetDominantFaceNormal(glassCandidates.Where(c => c.TransformedSolid != null).Select(c => c.TransformedSolid));
            SimpleLogger.Info($"[WindowAnalyzer] [GlassVector] Local dominant normal: {localNormal}");

            SimpleLogger.Info($"[WindowAnalyzer] [AreaCalculator] Starting area calculation for window {window.Id}...");
            Transform instanceTransform = window.GetTotalTransform();
            // The inverse maps world geometry back to family coordinates for the area calculation.
            Transform totalInvWorld = instanceTransform.Inverse;
            // Normalized after the transform so the area calculation gets a unit vector.
            XYZ worldNormal = instanceTransform.OfVector(localNormal).Normalize();

            var areaResult = _areaCalculator.Calculate(glassCandidates, scanResult.LocalTightBox, worldNormal, totalInvWorld, false);
            SimpleLogger.Info($"[WindowAnalyzer] [AreaCalculator] NetGlassArea: {areaResult.NetGlassArea:F4} sq ft, RefArea: {areaResult.CorrectedRefArea:F4} sq ft");

            // Holds only type-level values in local coordinates; UsesHeuristics becomes true if
            // even one glass candidate was heuristic.
            var cached = new CachedOpeningTypeData
            {
                LocalTightBox               = scanResult.LocalTightBox,
                TrueWidth                   = scanResult.TrueWidth,
                TrueHeight                  = scanResult.TrueHeight,
                LocalOutwardVector          = localNormal,
                NetGlassArea                = areaResult.NetGlassArea,
                CorrectedReferenceArea      = areaResult.CorrectedRefArea,
                VisualizationLoops          = areaResult.VisualizationLoops,
                LocalVisualizationSolid     = areaResult.VisualizationSolid,
                AreaCalculationLog          = areaResult.LogMessage,
                UsesHeuristics              = glassCandidates.Any(c => c.IsHeuristic),
                HasReferenceCorrection      = areaResult.IsReferenceCorrected
            };

            ElementId typeId = window.GetTypeId();
            // Stored under the same type id that AnalyzeWindow looked up, so later instances of
            // this type hit the cache.
            context.StoreWindowTypeCache(typeId, cached);
            SimpleLogger.Info($"[WindowAnalyzer] Cached type data for type {typeId}.");

            return cached;
        }

        /// <summary>
        /// Überträgt die gecachten Typ-Daten auf das WindowData-Objekt und berechnet
        /// instanz-spezifische Werte (CenterPoint, GlobalSillZ, OutwardVector).
        /// </summary>
        private static void ApplyTypeDataToWindow(
            CachedOpeningTypeData typeData,
            FamilyInstance        window,
            WindowData            windowData,
            IReadOnlyList<Room>   roomCluster)
        {
            // The instance transform is read fresh for each window, because cached data is local
            // and instances differ in position and rotation.
            Transform instanceTransform = window.GetTotalTransform();

            windowData.TrueWidth              = typeData.TrueWidth;
            windowData.WindowHeight           = typeData.TrueHeight;
            windowData.NetGlassArea           = typeData.NetGlassArea;
            windowData.CorrectedReferenceArea = typeData.CorrectedReferenceArea;
            windowData.VisualizationLoops     = typeData.VisualizationLoops;
            // A reference area at or below 0.001 sq ft gives a ratio of 0 instead of a division by
            // near zero; for example 12 sq ft of glass over 16 sq ft gives 0.75, logged as 75.00
            // %.
            windowData.GlazingRatio           = typeData.CorrectedReferenceArea > 0.001
                                                    ? typeData.NetGlassArea / typeData.CorrectedReferenceArea
                                                    : 0.0;

            // The log is copied and warned about for every instance, cache hits included, since it
            // belongs to the type.
            if (!string.IsNullOrEmpty(typeData.AreaCalculationLog))
            {
                windowData.AreaCalculationLog = typeData.AreaCalculationLog;
                SimpleLogger.Warn(WarningCode.W2504_GeometryCorrectionApplied, $"AreaCalculationLog: {typeData.AreaCalculationLog}");
            }

            // The center of the local box is taken as the window center and moved to world
            // coordinates.
            XYZ localCenter   = (typeData.LocalTightBox.Min + typeData.LocalTightBox.Max) / 2.0;
            windowData.CenterPoint = instanceTransform.OfPoint(localCenter);

            // Only the Z of the result is used; for example a box minimum Z of 0.5 ft on an
            // instance placed at Z 3 ft with no tilt gives a GlobalSillZ of 3.5 ft.
            XYZ localSill = new XYZ(0, 0, typeData.LocalTightBox.Min.Z);
            windowData.GlobalSillZ = instanceTransform.OfPoint(localSill).Z;

            // The cached local vector only proposes a direction; the resolver also uses the
            // instance, its world center and the room cluster to set the world outward vector.
            windowData.OutwardVector = GlassVectorResolver.Resolve(
                typeData.LocalOutwardVector, window, windowData.CenterPoint, roomCluster);

            SimpleLogger.Info($"[WindowAnalyzer] OutwardVector: {windowData.OutwardVector}, GlazingRatio: {windowData.GlazingRatio:P2}");
        }

        /// <summary>
        /// Führt den WallScanner aus, überträgt Ergebnisse auf WindowData und berechnet SillHeight.
        /// </summary>
        private WallDepthScanStatus RunInstanceAnalysis(
            WindowData        windowData,
            RoomData          roomData,
            FamilyInstance    window,
            View3D            view3d)
        {
            // Both values come from ApplyTypeDataToWindow, so this method must run after it.
            if (windowData.CenterPoint == null || windowData.OutwardVector == null)
            {
                SimpleLogger.Warn(WarningCode.W2503_HostInfoMissing,
                    $"Window {windowData.WindowId}: Missing center point or outward vector for instance analysis.");
                return WallDepthScanStatus.Failed;
            }

            // ── WallScanner: Außenfläche + Innenfläche + TotalSillDepth ─────────
            SimpleLogger.Info($"[WindowAnalyzer] [WallScanner] Starting wall depth scan for window {windowData.WindowId}...");
            var wallScanner = new WallScanner();
            // The host is cast with "as", so a host that is not a Wall reaches the scanner as
            // null.
            var depthResult = wallScanner.GetWallDepth(
                windowData.CenterPoint,
                windowData.OutwardVector,
                window.Host as Wall,
                view3d);

            // Starts as Verified and drops to Estimated only when the host-wall fallback supplies
            // the depth.
            WallDepthScanStatus depthStatus = WallDepthScanStatus.Verified;

            if (!depthResult.Success)
            {
                SimpleLogger.Debug($"[WindowAnalyzer] Raycast failed for window {windowData.WindowId}. Trying host-wall fallback.");
                // Used only after the raycast fails; it estimates depth from host metadata instead
                // of scene geometry.
                depthResult   = WallDepthFallback.FromHostWall(window.Host, windowData.CenterPoint, windowData.OutwardVector);

                if (!depthResult.Success)
                {
                    SimpleLogger.Warn(WarningCode.W2503_HostInfoMissing,
                        $"Window {windowData.WindowId}: Failed to determine wall depth (all phases failed).");
                    return WallDepthScanStatus.Failed;
                }

                // ── Warn-and-Proceed: Fallback wurde verwendet  ───────────────────────
                // FacadePoint/RoomPoint stammen aus einer Schätzung.
                depthStatus = WallDepthScanStatus.Estimated;
                // Feet become meters rounded to three places, then centimeters; for example 1.0 ft
                // gives 0.305 m, shown as 30.5 cm.
                SimpleLogger.Warn(WarningCode.W2510_WallDepthEstimated,
                    $"Window {windowData.WindowId}: Wall depth estimated from host wall metadata " +
                    $"({GeometryUtils.FeetToMeters(depthResult.TotalDepth, 3) * 100:F1} cm). " +
                    $"Separate adjacent walls (e.g. Dämmwand) are not included.");
            }

            windowData.TotalSillDepth = depthResult.TotalDepth;
            SimpleLogger.Info($"[WindowAnalyzer] [WallScanner] Depth: {depthResult.TotalDepth:F4} ft via {depthResult.Method}");

            // Signed distance from the center to the facade point along the outward vector; for
            // example a facade point 0.4 ft further out gives 0.4. DistanceOut is used when there
            // is no point.
            double outerDist = depthResult.FacadePoint != null
                ? (depthResult.FacadePoint - windowData.CenterPoint).DotProduct(windowData.OutwardVector)
                : depthResult.DistanceOut;

            // Measured in the opposite direction, so a room point on the inner side gives a
            // positive value; it is negated below to offset inward.
            double innerDist = depthResult.RoomPoint != null
                ? (windowData.CenterPoint - depthResult.RoomPoint).DotProduct(windowData.OutwardVector)
                : depthResult.DistanceIn;

            // Builds the window outline, sized by width and height, moved outward to the facade
            // plane.
            windowData.OuterProjectedPoints = GeometryUtils.CalculateProjectedCorners(
                windowData.CenterPoint, windowData.OutwardVector, outerDist, windowData.TrueWidth, windowData.WindowHeight);

            // The same outline moved inward to the room-side plane by the negated inner distance.
            windowData.InnerProjectedPoints = GeometryUtils.CalculateProjectedCorners(
                windowData.CenterPoint, windowData.OutwardVector, -innerDist, windowData.TrueWidth, windowData.WindowHeight);

            // Sill height is measured from the room's floor; for example GlobalSillZ 3.5 ft over a
            // floor at 0.5 ft gives 3.0 ft.
            windowData.SillHeight = windowData.GlobalSillZ - roomData.FloorElevation;

            // The sill corners are set only when both outlines have at least four points;
            // otherwise they stay unset.
            if (windowData.OuterProjectedPoints.Count >= 4 && windowData.InnerProjectedPoints.Count >= 4)
            {
                // Index 0 of the outer outline and index 2 of the inner outline span the sill from
                // facade to room side; which corners these are depends on the point order from
                // CalculateProjectedCorners.
                windowData.SillExtendedCorner1 = windowData.OuterProjectedPoints[0];
                windowData.SillExtendedCorner2 = windowData.InnerProjectedPoints[2];
            }

            return depthStatus;
        }

        /// <summary>
        /// Bestimmt die AnalysisConfidence basierend auf dem Scan-Pipeline-Ergebnis.
        /// </summary>
        private static AnalysisConfidenceLevel DetermineConfidence(
            CachedOpeningTypeData typeData,
            WallDepthScanStatus   wallDepthStatus)
        {
            // Precedence: a failed depth scan wins, then an estimated depth, then the type flags;
            // Verified needs a verified depth and a type with neither heuristics nor reference
            // correction.
            if (wallDepthStatus == WallDepthScanStatus.Failed)
                return AnalysisConfidenceLevel.Failed;

            // Wall-scan estimated (Fallback did it) → Verified ist nicht mehr korrekt
            if (wallDepthStatus == WallDepthScanStatus.Estimated)
                return AnalysisConfidenceLevel.Estimated;

            // Prüfe Typ-Daten
            if (!typeData.UsesHeuristics && !typeData.HasReferenceCorrection)
                return AnalysisConfidenceLevel.Verified;

            // For example a verified depth with heuristic glass candidates or a corrected
            // reference area still ends here as Estimated.
            return AnalysisConfidenceLevel.Estimated;
        }
    }
}
