using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Utils;

namespace LUX.Core;

/// <summary>
/// Resolves the TRUE outward direction of a window or door.
///
/// Revit's FacingOrientation / GetTotalTransform().BasisZ only tells us the
/// internal convention of the .rfa family — it is frequently MIRRORED or offset
/// depending on how the host and the family were constructed.
///
/// This class uses the spatial relationship between the element and its enclosing
/// Revit Room (RoomSideClassifier) to determine which world-space vector actually
/// points AWAY from the room interior toward the facade, i.e. toward the sky.
/// </summary>
public static class GlassVectorResolver
{
    /// <summary>
    /// Returns the corrected world-space outward-facing normal for glazing element <paramref name="fi"/>
    /// given the element's <paramref name="localAxis"/> and the enclosing <paramref name="roomCluster"/>.
    /// </summary>
    /// <param name="localAxis">The raw axis vector (local space, already normalized).</param>
    /// <param name="fi">The family instance (window or door).</param>
    /// <param name="centerPoint">World-space center of the glazing opening.</param>
    /// <param name="roomCluster">All Revit Rooms that belong to the same analysis zone.</param>
    /// <returns>World-space normalized outward vector pointing away from the room toward the sky.</returns>
    public static XYZ Resolve(
        XYZ localAxis,
        FamilyInstance fi,
        XYZ centerPoint,
        IReadOnlyList<Room> roomCluster)
    {
        try
        {
            // Step 1 — Transform local axis (from object origin) to world space.
            var transform = fi.GetTotalTransform();
            // OfVector applies only the rotation and scale of the transform, not its origin
            // offset. Normalizing keeps the result unit length when the instance transform is
            // scaled.
            var worldAxis = transform.OfVector(localAxis).Normalize();

            SimpleLogger.Info($"[GlassVectorResolver] {fi.Id}: local axis {localAxis} → world axis {worldAxis}");

            // Step 2 — Ask RoomSideClassifier which side of the wall (along our axis) is inside the room.
            var classification = RoomSideClassifier.Classify(centerPoint, worldAxis, roomCluster, 1.64);

            // Step 3 — Derive the true outward vector based on the classification result.
            XYZ trueOutwardVector;

            switch (classification)
            {
                case RoomSideResult.OutwardPositive:
                    // Positive side is outside — Revit's BasisZ already points the right way.
                    trueOutwardVector = worldAxis;
                    break;

                case RoomSideResult.OutwardNegative:
                    // Negative side is outside — the transform has flipped the convention.
                    trueOutwardVector = worldAxis.Negate();
                    break;

                case RoomSideResult.BothInside:
                    // Both sides of the host wall lie inside selected rooms.
                    // This means the opening faces inward (e.g., interior room-to-room window).
                    // Fall back to FacingOrientation as a best-effort (it may still be correct).
                    SimpleLogger.Warn(WarningCode.W2506_InteriorOpening, $"[GlassVectorResolver] {fi.Id}: Both sides inside selected rooms — interior opening suspected. Using FacingOrientation fallback.");
                    // The room test cannot decide the sign here, so FacingOrientation chooses
                    // between the axis and its negation.
                    trueOutwardVector = FallbackByFacingOrientation(worldAxis, fi);
                    break;

                default: // NeitherInside
                    // Host wall is thick enough that neither reference point landed inside selected rooms.
                    // Fall back to FacingOrientation.
                    SimpleLogger.Warn(WarningCode.W2507_RoomSideAmbiguous, $"[GlassVectorResolver] {fi.Id}: Neither side inside selected rooms (thick wall?). Using FacingOrientation fallback.");
                    trueOutwardVector = FallbackByFacingOrientation(worldAxis, fi);
                    break;
            }

            // Step 4 — Detect and report cases where Revit's internal convention disagrees with physical reality.
            // A Dot product between trueOutwardVector and Revit's FacingOrientation close to -1
            // means the family/placement was mirrored, causing Revit to point backwards.
            if (classification == RoomSideResult.OutwardPositive || classification == RoomSideResult.OutwardNegative)
            {
                // This check runs only for conclusive classifications. The fallback paths already
                // align the sign with FacingOrientation, so a disagreement cannot occur there.
                // Normalizing makes the dot a cosine in [-1, 1].
                var facingDot = trueOutwardVector.DotProduct(fi.FacingOrientation.Normalize());
                // The -0.001 tolerance flags only a clearly opposite direction. A dot of -0.0005,
                // meaning nearly perpendicular, is not reported, while -0.002 is.
                if (facingDot < -0.001)
                {
                    SimpleLogger.Warn(WarningCode.W2509_OutwardVectorCorrected,
                        $"[GlassVectorResolver] {fi.Id} ('{fi.Symbol.FamilyName}'): " +
                        $"Outward direction corrected via room geometry — " +
                        $"Revit's internal orientation points the wrong way (Dot={facingDot:F2}). " +
                        $"Likely cause: mirrored family placement.");
                }
            }

            return trueOutwardVector;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[GlassVectorResolver] Error resolving outward vector for {fi.Id}: {ex.Message}");
            // Any exception falls back to Revit's own FacingOrientation, so callers always get a
            // unit vector and never an exception, even if that vector may point inward.
            return fi.FacingOrientation.Normalize();
        }
    }

    /// <summary>
    /// Fallback used when room-side classification is inconclusive.
    ///
    /// If the computed world axis produces a negative dot product with FacingOrientation
    /// (meaning the axis pointed inward relative to Revit convention),
    /// we flip it as Revit is generally more reliable for well-formed families.
    /// </summary>
    private static XYZ FallbackByFacingOrientation(XYZ axis, FamilyInstance fi)
    {
        var facing = fi.FacingOrientation.Normalize();
        // Only the sign of the dot is used. The returned direction is always the world axis or its
        // negation, never FacingOrientation itself.
        var dot = axis.DotProduct(facing);

        // Same tolerance as the mismatch check. An axis almost perpendicular to FacingOrientation
        // is returned unflipped, so the fallback does not guarantee agreement.
        if (dot < -0.001)
        {
            SimpleLogger.Warn(WarningCode.W2509_OutwardVectorCorrected,
                $"[GlassVectorResolver] {fi.Id}: FacingOrientation fallback flipped axis (Dot={dot:F4}).");
            return axis.Negate();
        }

        return axis;
    }
}
