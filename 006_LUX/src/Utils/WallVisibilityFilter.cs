using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LUX.Models;

namespace LUX.Utils
{
    /// <summary>
    /// Selects the wall solids relevant to an analysis. It keeps walls near the cluster box or
    /// inside a viewing sector in front of any window or door, and keeps a wall whenever its data
    /// is missing.
    /// </summary>
    public static class WallVisibilityFilter
    {
        /// <summary>
        /// wallSolids must not be null; clusterBBox, windows and doors may be null. The result
        /// keeps input order. The tolerance widens every face of the cluster box.
        /// </summary>
        public static List<Solid> Filter(
            List<(Solid, Wall)> wallSolids,
            BoundingBoxXYZ clusterBBox,
            List<WindowData> windows,
            List<DoorData> doors,
            double proximityToleranceFeet)
        {
            var relevant = new List<Solid>(wallSolids.Count);
            if (wallSolids.Count == 0)
                return relevant;

            bool hasCluster = clusterBBox != null;
            bool hasApertures = (windows?.Count ?? 0) > 0 || (doors?.Count ?? 0) > 0;

            // With neither test available, all walls are kept rather than all dropped.
            if (!hasCluster && !hasApertures)
            {
                SimpleLogger.Debug("[WallVisibilityFilter] No cluster BBox and no apertures — keeping all walls unfiltered.");
                foreach (var tuple in wallSolids)
                    relevant.Add(tuple.Item1);
                return relevant;
            }

            // Visibility sector: 85 degrees each side = ~1.4835 rad half-angle
            double halfAngleRad = 85.0 * Math.PI / 180.0; // ~1.4835 rad

            int keptProximity = 0, keptVisibility = 0, filteredOut = 0, keptNoCurve = 0;

            foreach (var tuple in wallSolids)
            {
                var solid = tuple.Item1;
                var wall = tuple.Item2;

                IList<XYZ> curvePoints = null;
                BoundingBoxXYZ wallBBox = null;
                try
                {
                    // A null view returns the model-geometry box rather than a view-specific one.
                    wallBBox = wall.get_BoundingBox(null);

                    var locationCurve = wall.Location as LocationCurve;
                    if (locationCurve != null && locationCurve.Curve != null)
                        curvePoints = locationCurve.Curve.Tessellate();
                }
                catch
                {
                    // If anything goes wrong, keep the wall (don't silently hide geometry)
                }

                // No curve available: cannot perform the sector test — keep wall
                if (curvePoints == null || curvePoints.Count == 0)
                {
                    // This check comes first, so a wall without a usable location curve is kept
                    // whether or not a cluster exists.
                    relevant.Add(solid);
                    keptNoCurve++;
                    continue;
                }

                // --- BBox proximity: wall overlaps cluster area → always keep ---
                if (hasCluster && wallBBox != null && DoBBoxesOverlap(wallBBox, clusterBBox, proximityToleranceFeet))
                {
                    // Proximity is tested before the sector test, so a nearby wall is kept without
                    // looping over apertures.
                    relevant.Add(solid);
                    keptProximity++;
                    continue;
                }

                // --- Visibility sector: any part of the wall baseline within the sector → keep ---
                if (hasApertures && IsVisibleFromAnyAperture(curvePoints, windows, doors, halfAngleRad))
                {
                    relevant.Add(solid);
                    keptVisibility++;
                    continue;
                }

                // Wall is not relevant to this analysis
                filteredOut++;
            }

            SimpleLogger.Info($"[WallVisibilityFilter] {wallSolids.Count} walls → {keptProximity} proximity, {keptVisibility} visibility sector, {keptNoCurve} fallback (no curve), {filteredOut} filtered out.");
            return relevant;
        }

        private static bool DoBBoxesOverlap(BoundingBoxXYZ wallBBox, BoundingBoxXYZ clusterBBox, double tolerance)
        {
            // Axis-aligned overlap on all three axes. Example: with a 1 ft tolerance, a wall with
            // Max.X = 9 overlaps a cluster with Min.X = 10.
            return wallBBox.Max.X >= clusterBBox.Min.X - tolerance &&
                   wallBBox.Min.X <= clusterBBox.Max.X + tolerance &&
                   wallBBox.Max.Y >= clusterBBox.Min.Y - tolerance &&
                   wallBBox.Min.Y <= clusterBBox.Max.Y + tolerance &&
                   wallBBox.Max.Z >= clusterBBox.Min.Z - tolerance &&
                   wallBBox.Min.Z <= clusterBBox.Max.Z + tolerance;
        }

        private static bool IsVisibleFromAnyAperture(
            IList<XYZ> curvePoints,
            List<WindowData> windows,
            List<DoorData> doors,
            double halfAngleRad)
        {
            if (windows != null)
            {
                foreach (var w in windows)
                {
                    // An aperture without a centre or direction is skipped rather than counted as
                    // visible.
                    if (w.CenterPoint != null && w.OutwardVector != null)
                    {
                        if (IsBaselineVisibleFromSector(curvePoints, w.CenterPoint, w.OutwardVector, halfAngleRad))
                            return true;
                    }
                }
            }

            if (doors != null)
            {
                foreach (var d in doors)
                {
                    if (d.CenterPoint != null && d.OutwardVector != null)
                    {
                        if (IsBaselineVisibleFromSector(curvePoints, d.CenterPoint, d.OutwardVector, halfAngleRad))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if any part of the wall baseline (curve polyline) falls within
        /// the visibility sector originating at <paramref name="origin"/>, pointing in
        /// <paramref name="direction"/>, spanning ±<paramref name="halfAngleRad"/>.
        /// Uses point-in-cone and segment-edge intersection tests in XY plane (Z-up ignored).
        /// </summary>
        private static bool IsBaselineVisibleFromSector(
            IList<XYZ> curvePoints,
            XYZ origin,
            XYZ direction,
            double halfAngleRad)
        {
            // Normalize direction in XY plane only
            double dirLen = Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y);
            // A direction with almost no XY component, such as a vertical one, counts as visible,
            // so the wall is kept.
            if (dirLen < 1e-3) return true; // degenerate direction, keep to be safe

            double dx = direction.X / dirLen;
            double dy = direction.Y / dirLen;

            // Pre-compute sector edge unit vectors
            XYZ edge1 = RotateXY(dx, dy, halfAngleRad);
            XYZ edge2 = RotateXY(dx, dy, -halfAngleRad);
            // An 85° half-angle gives cos ≈ 0.0872, so a point passes when it lies within 85° of
            // the direction, almost the whole front half-plane.
            double cosHalf = Math.Cos(halfAngleRad);

            for (int i = 0; i < curvePoints.Count; i++)
            {
                XYZ testPt = curvePoints[i];

                // Check if the endpoint itself is inside the cone
                if (IsPointInSector(origin, dx, dy, cosHalf, testPt))
                    return true;

                // Check if segment [i, i+1] crosses either sector edge ray
                if (i + 1 < curvePoints.Count)
                {
                    // The segment test catches a wall whose tessellation points all lie outside
                    // the sector but whose baseline passes through it, e.g. a long wall running
                    // across in front of the aperture.
                    XYZ nextPt = curvePoints[i + 1];
                    if (DoesSegmentCrossSectorEdge(origin, edge1, testPt, nextPt) ||
                        DoesSegmentCrossSectorEdge(origin, edge2, testPt, nextPt))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if a point (X, Y only) is within a sector defined by origin, direction (unit),
        /// and cosine of the half-angle.
        /// </summary>
        private static bool IsPointInSector(XYZ origin, double dirX, double dirY, double cosHalf, XYZ testPoint)
        {
            double vx = testPoint.X - origin.X;
            double vy = testPoint.Y - origin.Y;
            double vLen = Math.Sqrt(vx * vx + vy * vy);

            // A point within 1e-3 of the aperture centre counts as inside.
            if (vLen < 1e-3) return true; // at origin

            double dot = dirX * (vx / vLen) + dirY * (vy / vLen); // cos of angle between dir and v
            // Heights are not compared, so a point above or below the aperture in plan tests the
            // same as one at its level.
            return dot >= cosHalf;
        }

        /// <summary>
        /// Check if segment [p, q] crosses the ray from origin along edgeDir (unit vector).
        /// Uses 2D cross-product / parametric intersection test in XY plane.
        /// </summary>
        private static bool DoesSegmentCrossSectorEdge(
            XYZ origin, XYZ edgeDir,
            XYZ p, XYZ q)
        {
            // Ray A: origin + t*edgeDir, t >= 0
            // Segment B: p → q
            // Solve: origin + t*edgeDir = p + s*(q-p)
            double ax = edgeDir.X;
            double ay = edgeDir.Y;

            double bx = q.X - p.X;
            double by = q.Y - p.Y;

            double denom = ax * by - ay * bx;
            // The cross product scales with segment length, so near-parallel or very short
            // segments count as not crossing. An endpoint inside the sector is still caught by the
            // point test.
            if (Math.Abs(denom) < 1e-3)
                return false; // parallel or collinear

            double dx = p.X - origin.X;
            double dy = p.Y - origin.Y;

            // By Cramer's rule, t is the distance along the unit edge ray and s is the fraction of
            // the way from p to q.
            double t = (dx * by - dy * bx) / denom;
            double s = (dx * ay - dy * ax) / denom;

            // t >= 0: intersection lies on the ray; s in [0,1]: intersection lies on the segment
            return t >= 0.0 && s >= 0.0 && s <= 1.0;
        }

        private static XYZ RotateXY(double dirX, double dirY, double angleRad)
        {
            double cos = Math.Cos(angleRad);
            double sin = Math.Sin(angleRad);
            // Counter-clockwise rotation: a positive angle gives the left sector edge and a
            // negative angle the right. Z is zeroed.
            return new XYZ(
                dirX * cos - dirY * sin,
                dirX * sin + dirY * cos,
                0.0);
        }
    }
}
