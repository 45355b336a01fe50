using LUX.Utils;
using LUX.Models;
using Autodesk.Revit.DB;

namespace LUX.Core.Window;

/// <summary>
/// Measures the depth of a curtain wall / exterior wall relative to a window opening
/// by firing orthogonal raycasts from within the wall body outward and inward.
///
/// ── Strategy ("lateral probe along facade") ──────────────────────────────────────────
/// Two-phase measurement designed to work for ALL window orientations (including
/// perfectly parallel to the wall surface, e.g. a south-facing window on an east/west wall).
///
/// PHASE 0 — Probe Start Projection:
///     Project openingCenter onto the wall's location line, then nudge it toward the
///     midpoint between the wall's exterior and interior faces.
///
/// PHASE 1 — Lateral probe + wall-normal depth measurement:
///     Shoot a small horizontal probe (right first) to find a known host-wall hit.
///     The anchor point is a small offset (~5 mm) past that hit — inside the wall.
///     From that anchor, fire rays orthogonal to the facade in both directions.
///
/// PHASE 2 — Left-probe fallback:
///     If the right probe fails, try the left probe before giving up.
///
/// ── Why this is necessary ───────────────────────────────────────────────────────────
/// When the window plane is parallel to the facade (rare but real), the outward ray
/// hits nothing → single-ray strategies return null. The lateral probe solves this
/// by ACTIVELY SEARCHING along the perpendicular axis rather than hoping the opening
/// center happens to lie within the wall mass.
/// </summary>
public class WallScanner
{
    /// <summary>
    /// Returns the first successful depth measurement, trying the right lateral probe before the
    /// left one. Null inputs, a missing host wall, or a host wall whose location is not a straight
    /// line all give a Failed result before any ray is cast.
    /// </summary>
    public WallDepthResult GetWallDepth(
        XYZ openingCenter,
        XYZ outwardVector,
        Autodesk.Revit.DB.Wall? hostWall,
        View3D view3d)
    {
        if (openingCenter == null)
        {
            SimpleLogger.Error("[WallScanner] openingCenter is null.");
            return WallDepthResult.Failed();
        }

        if (outwardVector == null)
        {
            SimpleLogger.Error("[WallScanner] outwardVector is null.");
            return WallDepthResult.Failed();
        }

        if (view3d == null)
        {
            SimpleLogger.Error("[WallScanner] view3d is null.");
            return WallDepthResult.Failed();
        }

        // ── Resolve host Wall and its straight location line ──────────────────────────
        if (hostWall == null)
        {
            SimpleLogger.Debug("[WallScanner] hostWall is null. Cannot perform host-validated lateral probe.");
            return WallDepthResult.Failed();
        }

        // Walls placed without a LocationCurve give null here, which the Line pattern below also
        // rejects.
        Curve? wallCurve = (hostWall.Location as LocationCurve)?.Curve;

        // Both a null curve and any non-Line curve fall into this branch.
        if (wallCurve is not Line wallLine)
        {
            // Curved host walls (arcs) are not yet supported by the lateral probe.
            SimpleLogger.Warn(WarningCode.W2511_CurvedHostWall,
                $"[WallScanner] Host wall {hostWall.Id} has curved geometry. Lateral probe skipped.");
            return WallDepthResult.Failed();
        }

        // The probe starts from the opening center, projected onto the wall line and moved toward
        // the middle of the wall's thickness when face geometry allows it.
        var probeStart = GetProbeStart(openingCenter, wallLine, hostWall, outwardVector);

        // ── ReferenceIntersector setup ────────────────────────────────────────────────
        // Depth rays see all walls; the lateral probe is restricted to the host wall only.
        var target = new ReferenceIntersector(
            new ElementCategoryFilter(BuiltInCategory.OST_Walls),
            FindReferenceTarget.Element,
            view3d)
        {
            FindReferencesInRevitLinks = false
        };

        // The lateral probe only sees the host wall, so the anchor always lies in the host wall's
        // body. The depth rays use the all-walls intersector instead, so faces of adjoining walls
        // can also be counted.
        var probeIntersector = new ReferenceIntersector(
            new ElementIdSetFilter(new List<ElementId> { hostWall.Id }),
            FindReferenceTarget.Element,
            view3d)
        { FindReferencesInRevitLinks = false };

        // ── Facade face normal (perpendicular to outward vector) ──────────────────────
        // This is the direction we need to translate inward to find the host-wall hit.
        var facadeNormal = outwardVector.CrossProduct(XYZ.BasisZ).Normalize();

        // ── Phase 1: Probe right (positive facade normal side) ────────────────────────
        // The pipeline: find lateral anchor → 0.016 ft nudge → raycast both dirs
        // → gap detection. Each failure is logged for diagnostics.
        var rightAnchor = FindLateralAnchor(probeIntersector, probeStart, facadeNormal);

        // A right anchor alone does not end the search; the depth scan from it must also succeed.
        if (rightAnchor != null)
        {
            var rightResult = MeasureDepthFromAnchor(
                target, rightAnchor, outwardVector,
                WallDepthMethod.LateralProbeRight);

            if (rightResult.Success)
            {
                SimpleLogger.Debug(
                    $"[WallScanner] Phase 1 (right probe) succeeded. " +
                    $"DistanceOut: {rightResult.DistanceOut:F4} ft, DistanceIn: {rightResult.DistanceIn:F4} ft");

                return rightResult;
            }

            SimpleLogger.Debug("[WallScanner] Phase 1: anchor found but depth scan failed. Trying left.");
        }
        else
        {
            SimpleLogger.Debug("[WallScanner] Phase 1: no host-wall hit within probe distance on right side.");
        }

        // ── Phase 2: Probe left (negative direction) ──────────────────────────────────
        // Always retry left if right failed, regardless of whether the right anchor
        // existed. A right anchor doesn't guarantee right probe success
        // (e.g., window near wall edge → sideward rays hit wall end caps or nothing).
        var leftAnchor = FindLateralAnchor(probeIntersector, probeStart, -facadeNormal);

        // The left probe runs after any right-side failure, whether or not the anchor was found.
        if (leftAnchor != null)
        {
            var leftResult = MeasureDepthFromAnchor(
                target, leftAnchor, outwardVector,
                WallDepthMethod.LateralProbeLeft);

            if (leftResult.Success)
            {
                SimpleLogger.Debug(
                    $"[WallScanner] Phase 2 (left probe) succeeded. " +
                    $"DistanceOut: {leftResult.DistanceOut:F4} ft, DistanceIn: {leftResult.DistanceIn:F4} ft");

                return leftResult;
            }

            SimpleLogger.Debug("[WallScanner] Phase 2: anchor found but depth scan failed.");
        }
        else
        {
            SimpleLogger.Debug("[WallScanner] Phase 2: no host-wall hit within probe distance on left side.");
        }

        // ── Failure: Both directions failed ──────────────────────────────────────────
        SimpleLogger.Debug("[WallScanner] Both lateral probes failed. Caller should apply host-wall fallback.");

        // Reached only when neither side produced a successful depth scan.
        return WallDepthResult.Failed();
    }

    // ═══════════════════════════════════════════════════════════════════════════════════
    // PRIVATE HELPERS
    // ═══════════════════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Project opening center onto wall location line, then nudge it toward the
    /// midpoint between the wall's exterior and interior faces.
    /// </summary>
    private static XYZ GetProbeStart(
        XYZ openingCenter,
        Line wallLine,
        Autodesk.Revit.DB.Wall hostWall,
        XYZ outwardVector)
    {
        // The opening center itself is used when the projection throws.
        XYZ wallLineProbeStart;

        try
        {
            // Only X and Y of the projected point are kept; the projection is taken onto the
            // bounded location line.
            var wallProjection = wallLine.Project(openingCenter);
            var projectedPoint = wallProjection.XYZPoint;
            // Keep Z from opening center — wall location line Z is arbitrary in Revit
            wallLineProbeStart = new XYZ(projectedPoint.X, projectedPoint.Y, openingCenter.Z);
        }
        catch
        {
            SimpleLogger.Debug("[WallScanner] Wall location line projection failed. Using opening center as probe start.");
            wallLineProbeStart = openingCenter;
        }

        // The wall location line is shifted relative to the wall's physical faces
        // depending on the wall type's Location Line setting. Use the face distances
        // along outwardVector to nudge the probe toward the midpoint between the faces.
        if (TryGetFaceDistances(hostWall, wallLineProbeStart, outwardVector,
                                out var dExt, out var dInt))
        {
            // Worked example: dExt = 0.5 ft and dInt = -0.3 ft give midOffset = 0.1 ft. The start
            // moves 0.1 ft outward and ends 0.4 ft from each face.
            var midOffset = (dExt + dInt) / 2.0;   // Signed: positive = outward, negative = inward
            SimpleLogger.Debug(
                $"[WallScanner] Wall faces from projected point: dExt={dExt:F4} ft, dInt={dInt:F4} ft → midOffset={midOffset:F4} ft.");
            return wallLineProbeStart + outwardVector * midOffset;
        }

        // Reached when face distances are unavailable, for example with no planar side faces or a
        // face plane parallel to outwardVector.
        SimpleLogger.Debug("[WallScanner] GetSideFaces unavailable; using projected point without nudge.");
        return wallLineProbeStart;
    }

    /// <summary>
    /// PHASE 1 HELPER — Probe in one perpendicular direction and find a host-wall hit.
    /// Returns a nudged anchor point (~5 mm past the hit surface) or null.
    ///
    /// STRATEGY: Uses ReferenceIntersector.FindNearest(start, dir) for hit detection.
    /// Hits closer than 0.001 ft or farther than 13.12 ft (4 m) are ignored.
    /// </summary>
    private static XYZ? FindLateralAnchor(
        ReferenceIntersector   probeIntersector,
        XYZ                    probeStart,
        XYZ                    probeDir)
    {
        // Fire a ray from the probe start along the facade.
        var hit = probeIntersector.FindNearest(probeStart, probeDir);

        // Hits at 0.001 ft or less are treated as the ray's own start. 13.12 ft × 0.3048 ≈ 4.0 m.
        if (hit == null || hit.Proximity <= 0.001 || hit.Proximity > 13.12) // > 4m
            return null;

        // The anchor below lies 0.016 ft (≈ 4.9 mm) past the hit along probeDir. That places it
        // just inside the host wall surface that was struck.
        SimpleLogger.Debug($"[WallScanner] Lateral probe hit host wall at {hit.Proximity:F4} ft.");

        // Anchor = hit point + ~5mm past the hit surface, inside the wall mass.
        return probeStart + (probeDir * (hit.Proximity + 0.016));
    }

    /// <summary>
    /// PHASE 1 HELPER — From a confirmed inside-wall anchor, fire orthogonal rays
    /// in both outward and inward directions and collect depth + reference points.
    /// </summary>
    private static WallDepthResult MeasureDepthFromAnchor(
        ReferenceIntersector             intersector,
        XYZ                              anchorPoint,
        XYZ                              outwardVector,
        WallDepthMethod                  method)
    {
        try
        {
            // Find returns every wall hit along the ray, not only the nearest one. This lets gap
            // detection pick the far face of a multi-layer or curtain wall.
            var outwardHits = intersector.Find(anchorPoint, outwardVector);
            var inwardHits  = intersector.Find(anchorPoint, -outwardVector);

            var outwardHit  = FindFurthestHitWithGapDetection(outwardHits);
            var inwardHit   = FindFurthestHitWithGapDetection(inwardHits);

            // Past this check, at most one side is null.
            if (outwardHit == null && inwardHit == null)
            {
                SimpleLogger.Debug("[WallScanner] No hits on either side (outward + inward).");
                return WallDepthResult.Failed();
            }

            // Both sides are required for success; a single-sided hit always fails.
            if (outwardHit == null)
            {
                // A wall with no detectable outer face is not a valid glazing wall.
                SimpleLogger.Debug($"[WallScanner] No outward hit. Inward hit at {inwardHit!.Proximity:F4} ft.");
                return WallDepthResult.Failed();
            }

            if (inwardHit == null)
            {
                // A wall with no detectable interior face cannot provide a room point.
                SimpleLogger.Debug($"[WallScanner] No inward hit. Outward hit at {outwardHit!.Proximity:F4} ft.");
                return WallDepthResult.Failed();
            }

            // GlobalPoint of each reference is the ray's hit point, so FacadePoint and RoomPoint
            // are the outermost and innermost accepted hits.
            var exteriorRef = outwardHit.GetReference();
            var interiorRef = inwardHit.GetReference();

            if (exteriorRef == null || interiorRef == null)
            {
                SimpleLogger.Debug("[WallScanner] GetReference() returned null. Aborting.");
                return WallDepthResult.Failed();
            }

            // Example: DistanceOut 0.3 ft and DistanceIn 0.5 ft give TotalDepth 0.8 ft measured
            // through the anchor.
            return new WallDepthResult
            {
                DistanceOut = outwardHit.Proximity,
                DistanceIn  = inwardHit.Proximity,
                FacadePoint = exteriorRef.GlobalPoint,
                RoomPoint   = interiorRef.GlobalPoint,
                Success     = true,
                Method      = method
            };
        }
        catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
        {
            // The Revit-specific exception is caught first so its message is logged as a raycast
            // failure; anything else also logs a stack trace.
            SimpleLogger.Error("[WallScanner] Revit raycast failed: " + ex.Message);
            return WallDepthResult.Failed();
        }
        catch (Exception ex)
        {
            SimpleLogger.Error("[WallScanner] Unexpected error: " + ex.Message);
            SimpleLogger.Debug("[WallScanner] Stack trace: " + ex.StackTrace);
            return WallDepthResult.Failed();
        }
    }

    /// <summary>
    /// GAP DETECTION — Walks sorted proximity hits (0.001 ft &lt; proximity ≤ 2 ft) in
    /// ascending order and breaks at the first gap > 400mm. Returns the last hit before the gap.
    /// </summary>
    private static ReferenceWithContext? FindFurthestHitWithGapDetection(
        IList<ReferenceWithContext> hits)
    {
        // Hits beyond 2.0 ft (≈ 610 mm) from the anchor are dropped before gaps are measured.
        var sorted = hits
            .Where(h => h.Proximity > 0.001 && h.Proximity <= 2.0)
            .OrderBy(h => h.Proximity)
            .ToList();

        if (sorted.Count == 0)
            return null;

        // The nearest hit is always kept, even when it is the only one.
        ReferenceWithContext? lastValidHit = sorted[0];

        for (int i = 1; i < sorted.Count; i++)
        {
            var currentProximity = sorted[i].Proximity;
            var previousProximity = sorted[i - 1].Proximity;
            var gap = currentProximity - previousProximity;

            // 1.312 ft × 0.3048 ≈ 400 mm. Example: hits at 0.2, 0.5 and 1.9 ft stop at the 1.4 ft
            // gap and return 0.5 ft. Because of the 2.0 ft cap, a break can only occur after a hit
            // closer than 0.688 ft.
            if (gap > 1.312) // ~400 mm — absorbs mullion/spandrel joints in curtain walls
                break;

            lastValidHit = sorted[i];
        }

        return lastValidHit;
    }

    /// <summary>
    /// Returns signed distances to the wall's exterior and interior faces
    /// along the perpendicular axis, measured from <paramref name="referencePoint"/>.
    ///
    /// CONVENTION: Positive = in the outwardVector direction (outside the building).
    ///
    /// FACE SELECTION: From the Exterior side faces, the one whose FaceNormal is most
    /// aligned with outwardVector is used; from the Interior side faces, the one least
    /// aligned with outwardVector.
    ///
    /// IMPORTANT: outwardVector MUST be the actual building-outward direction, NOT
    /// the raw wall Location Line normal (which carries no exterior/interior convention).
    ///
    /// Returns false when wall has no face geometry (pure metadata wall) so the
    /// caller can skip the nudge silently.
    /// </summary>
    internal static bool TryGetFaceDistances(
        Autodesk.Revit.DB.Wall hostWall,
        XYZ referencePoint,
        XYZ outwardVector,
        out double dExt,
        out double dInt)
    {
        // Both outputs stay NaN on every false return that occurs before the distances are
        // computed.
        dExt = double.NaN;
        dInt = double.NaN;

        try
        {
            // Get the side faces of both the Exterior and Interior shell layers.
            var extRefs = HostObjectUtils.GetSideFaces(hostWall, ShellLayerType.Exterior);
            var intRefs = HostObjectUtils.GetSideFaces(hostWall, ShellLayerType.Interior);

            if (extRefs.Count == 0 || intRefs.Count == 0)
                return false; // Wall exists but has no Exterior or Interior side faces

            // Non-planar side faces become null through the cast and are removed by OfType; if
            // none are planar, the result is null.
            var exteriorFace = extRefs
                .Select(r => hostWall.GetGeometryObjectFromReference(r) as PlanarFace)
                .OfType<PlanarFace>()
                .OrderByDescending(f => f.FaceNormal.DotProduct(outwardVector))
                .FirstOrDefault();

            // Ascending order picks the interior face whose normal points most against
            // outwardVector.
            var interiorFace = intRefs
                .Select(r => hostWall.GetGeometryObjectFromReference(r) as PlanarFace)
                .OfType<PlanarFace>()
                .OrderBy(f => f.FaceNormal.DotProduct(outwardVector))
                .FirstOrDefault();

            if (exteriorFace == null || interiorFace == null)
                return false;

            dExt = SignedDistanceToFacePlane(referencePoint, exteriorFace, outwardVector);
            dInt = SignedDistanceToFacePlane(referencePoint, interiorFace, outwardVector);

            // NaN means outwardVector is parallel to that face's plane.
            if (double.IsNaN(dExt) || double.IsNaN(dInt))
                return false;

            return true;
        }
        catch
        {
            // Any geometry exception is reported as "no face distances", so the caller continues
            // without the nudge.
            return false;
        }
    }

    /// <summary>
    /// Signed distance from <paramref name="point"/> to the geometric plane of
    /// <paramref name="face"/>, measured along <paramref name="refDir"/>.
    ///
    /// POSITIVE = the plane lies ahead of the point in refDir direction.
    /// Returns NaN when refDir is parallel to the face plane.
    /// </summary>
    private static double SignedDistanceToFacePlane(
        XYZ point, PlanarFace face, XYZ refDir)
    {
        // Ray-plane intersection along refDir from 'point'.
        XYZ faceNormal = face.FaceNormal;
        // Any point on the face serves as a point on its infinite plane; the result does not
        // depend on the face's extent.
        XYZ faceOrigin =  face.Evaluate(UV.Zero);

        // Ray-plane intersection: Where does refDir (from point) hit this plane?
        var t = faceOrigin.DotProduct(faceNormal)
              - point.DotProduct(faceNormal);

        // t / t2 solves (point + refDir·d − origin)·n = 0 for d. Example: n = (1,0,0), plane at x
        // = 1, point at x = 0, refDir = (1,0,0) gives d = 1; refDir = (-1,0,0) gives d = -1.
        var t2 = refDir.DotProduct(faceNormal);

        // If refDir is perpendicular to faceNormal (parallel to plane), avoid div/0.
        if (Math.Abs(t2) < 1e-6)
            return double.NaN;

        // Distance along refDir to reach the plane: positive = outward from 'point'.
        return t / t2;
    }

    // ────────────────────────────────────────────────────────────────────────────────────
    // Result pattern. Factory methods + pattern-match on Success.
    public class WallDepthResult
    {
        public double DistanceOut { get; init; }
        public double DistanceIn  { get; init; }
        /// <summary>
        /// Sum of the two hit distances from the anchor. Both hits lie on opposite rays, so this is
        /// the full measured thickness along outwardVector.
        /// </summary>
        public double TotalDepth => DistanceOut + DistanceIn;

        /// <summary>
        /// ANALYTICAL REFERENCE POINT (Exterior)
        /// This is the exact 3D coordinate of the exterior wall face.
        /// Use this for NREL vector flipping and exclusive dot-product math
        /// to prevent centroid-based metadata anomalies.
        /// </summary>
        public XYZ   FacadePoint  { get; init; }

        /// <summary>
        /// ANALYTICAL REFERENCE POINT (Interior)
        /// This is the exact 3D coordinate of the interior wall face (where
        /// the daylight opening exits the wall envelope into the room air space).
        ///
        /// This is the authoritative origin for inward-ray corrections and should
        /// be preferred over the VG centroid (Window.get_BoundingBox(null)).
        /// </summary>
        public XYZ?   RoomPoint   { get; init; }

        /// <summary>
        /// Read the other members only when this is true; Failed() leaves the distances at 0.
        /// </summary>
        public bool   Success     { get; init; }

        /// <summary>
        /// None here and in Failed() marks results that no probe produced.
        /// </summary>
        public WallDepthMethod Method { get; init; } = WallDepthMethod.None;

        /// <summary>Convenience factory for raycast failure — success = false, method = None.</summary>
        public static WallDepthResult Failed() => new()
        {
            Success = false,
            Method  = WallDepthMethod.None
        };
    }

    /// <summary>Indicates which measurement strategy produced this result.</summary>
    public enum WallDepthMethod
    {
        /// <summary>
        /// Measured from a lateral probe hit along the facade direction.
        /// Direction: positive facade-normal side of the window opening.
        /// </summary>
        LateralProbeRight,

        /// <summary>
        /// Measured from a lateral probe hit along the facade direction.
        /// Direction: negative facade-normal side of the window opening.
        /// </summary>
        LateralProbeLeft,

        /// <summary>
        /// Measured from host-wall metadata.
        /// Used when host wall is known but ReferenceIntersector fails.
        /// </summary>
        HostWallMetadata,

        /// <summary>No successful hit — raycast failed or geometry is pathological.</summary>
        None
    }
}
