using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Core.Window;
using LUX.Utils;

namespace LUX.Core.Door
{
    /// <summary>
    /// Computes the dominant glass normal and the outward-pointing vector for a door opening
    /// from glass candidate geometry.
    /// </summary>
    public static class DoorGlassVector
    {
        /// <summary>
        /// Equality uses IsAlmostEqualTo's tolerance. Near-equal vectors can't be given matching
        /// hash codes, so the constant hash sends every key through a linear comparison.
        /// </summary>
        private class XyzEqualityComparer : IEqualityComparer<XYZ>
        {
            public bool Equals(XYZ a, XYZ b)
            {
                if (a == null && b == null) return true;
                if (a == null || b == null) return false;
                return a.IsAlmostEqualTo(b);
            }

            public int GetHashCode(XYZ obj)
            {
                // Simplification: returning 0 forces all XYZs into the same hash bucket,
                // which keeps the tolerance-based equality consistent.
                return 0;
            }
        }
        /// <summary>
        /// Scans all faces across the provided glass candidates' transformed solids,
        /// groups planar faces by their normalized normal vector, and selects the normal 
        /// with the highest accumulated area.
        /// </summary>
        public static XYZ GetDominantNormalLocal(List<GlassCandidate> candidates)
        {
            // Group dictionary keys as XYZ
            var normalMap = new Dictionary<XYZ, double>(new XyzEqualityComparer());

            foreach (var candidate in candidates)
            {
                // Candidates without a solid add nothing.
                if (candidate.TransformedSolid == null) continue;

                foreach (var obj in candidate.TransformedSolid.Faces)
                {
                    if (obj is PlanarFace face)
                    {
                        // The normal is normalized before grouping. Faces with the same direction
                        // but different stored lengths then share one key.
                        XYZ normal = face.FaceNormal.Normalize();

                        // Normalize vector sign: enforce positive convention to prevent flat-face duplication
                        if (IsNegative(normal))
                        {
                            normal = -normal;
                        }

                        if (!normalMap.ContainsKey(normal))
                        {
                            normalMap[normal] = 0.0;
                        }
                        // Area is accumulated in internal units (square feet). Only the relative
                        // totals matter.
                        normalMap[normal] += face.Area;
                    }
                }
            }

            // This is reached with no candidates, no solids, or no planar faces.
            if (normalMap.Count == 0)
            {
                // Absolute fail-safe
                return XYZ.BasisY;
            }

            // Find the vector corresponding to the highest area in the global map
            var dominant = normalMap.OrderByDescending(x => x.Value).First();

            // OrderByDescending is stable, so when two normals have equal area, the one seen first
            // wins. The sign is canonical, so the result carries no inward or outward meaning;
            // that is resolved by GlassVectorResolver.
            return dominant.Key;
        }

        /// <summary>
        /// Delegates directional resolution of a local axis to <see cref="GlassVectorResolver"/>.
        /// </summary>
        public static XYZ DetermineOutwardVectorFromLocalAxis(
            XYZ localAxis,
            FamilyInstance fi,
            XYZ centerPoint,
            IReadOnlyList<Room> roomCluster)
        {
            return GlassVectorResolver.Resolve(localAxis, fi, centerPoint, roomCluster);
        }

        /// <summary>
        /// The first component outside ±1e-9 decides the sign. For example, (0, -1, 0) is negative
        /// and is flipped to (0, 1, 0), so a pane's front and back faces share one key.
        /// </summary>
        private static bool IsNegative(XYZ vec)
        {
            if (vec.X < -1e-9) return true;
            if (vec.X > 1e-9) return false;
            if (vec.Y < -1e-9) return true;
            if (vec.Y > 1e-9) return false;
            if (vec.Z < -1e-9) return true;
            return false;
        }
    }
}
