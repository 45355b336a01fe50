/*
 * Runs a window FamilyInstance through a fixed series of checks: null, window category, in-place
 * family, blacklisted name terms, corner patterns, minimum size and non-exterior host wall. It
 * returns the first rejection it meets, or a pass. Because the checks run in this order, a window
 * that fails several of them reports only the earliest one. Every rejection is logged as a warning
 * through one of two Reject overloads, and only the host-wall case uses the overload that takes a
 * WarningCode.
 */
using Autodesk.Revit.DB;
using LUX.Utils;
using LUX.Models;

namespace LUX.Core.Window;

/// <summary>
/// Pre-flight filter to discard non-standard windows before geometry analysis.
/// Rejects: non-window categories, In-Place families, blacklisted family names,
/// corner windows, windows smaller than the minimum dimension, and windows hosted
/// in non-exterior walls.
/// </summary>
public static class WindowFilter
{
    public static OpeningFilterResult IsValidCandidate(FamilyInstance? fi)
    {
        // A null element has no Id, so the rejection is logged with InvalidElementId.
        if (fi == null)
            return Reject(ElementId.InvalidElementId, "Element is null.");

        if (!GeometryUtils.IsCategory(fi, BuiltInCategory.OST_Windows))
            return Reject(fi.Id, $"Invalid category for this analysis: {fi.Category.Name}.");

        if (fi.Symbol.Family.IsInPlace)
            return Reject(fi.Id, "In-Place families are not supported.");

        // Both names are lowercased before matching, so the blacklist terms are compared against
        // lowercase text.
        var famName  = fi.Symbol.FamilyName.ToLowerInvariant();
        var typeName = fi.Name.ToLowerInvariant();
        var blockedTerm = Constants.BlacklistedNames
            .FirstOrDefault(term => famName.Contains(term) || typeName.Contains(term));

        if (blockedTerm != null)
        {
            // When the term appears in both names, FamilyName is the one reported.
            var location = famName.Contains(blockedTerm) ? "FamilyName" : "TypeName";
            return Reject(fi.Id, $"Name contains blacklisted term '{blockedTerm}' in {location} (Family: '{famName}', Type: '{typeName}').");
        }

        if (Constants.CornerKeywordPatterns.Any(pattern => pattern.IsMatch(famName) || pattern.IsMatch(typeName)))
            return Reject(fi.Id, "Corner window detected, not currently supported.");

        var bb = fi.get_BoundingBox(null);
        // When there is no bounding box, the size check is skipped rather than failed.
        if (bb != null)
        {
            var heightFt = bb.Max.Z - bb.Min.Z;
            // The larger horizontal extent is used; for example, a 0.1 ft by 1.5 ft box gives 1.5
            // ft, which is then compared with the threshold.
            var planeEdgeFt = Math.Max(bb.Max.X - bb.Min.X, bb.Max.Y - bb.Min.Y);
            var minDimFt = UnitUtils.ConvertToInternalUnits(
                200.0,
                UnitTypeId.Millimeters);

            if (planeEdgeFt < minDimFt || heightFt < minDimFt)
                return Reject(fi.Id, "Dimensions smaller than minimum threshold (200mm).");
        }

        // Reject early when the window's host wall is not EXTERIOR, so no
        // ray-cast runs against a wall that cannot be a daylight opening.
        if (fi.Host is Autodesk.Revit.DB.Wall hostWall &&
            hostWall.WallType.Function != WallFunction.Exterior)
        {
            return Reject(fi.Id, WarningCode.W2508_NonExteriorHostWall,
                $"Host wall '{hostWall.Name}' has function {hostWall.WallType.Function} — not a daylight opening.");
        }

        // This point is reached only after every check passes; a window whose host is not a Wall
        // is never rejected by the host check.
        SimpleLogger.Info($"[WindowFilter] Window {fi.Id} passed pre-flight checks.");
        return OpeningFilterResult.Passed();
    }

    private static OpeningFilterResult Reject(ElementId windowId, string reason)
    {
        SimpleLogger.Warn($"[WindowFilter] Window {windowId} REJECTED: {reason}");
        return OpeningFilterResult.Rejected(reason);
    }

    private static OpeningFilterResult Reject(ElementId windowId, WarningCode code, string reason)
    {
        SimpleLogger.Warn(code, $"[WindowFilter] Window {windowId} REJECTED: {reason}");
        return OpeningFilterResult.Rejected(reason);
    }
}
