using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// Session-wide cache of transformed context solids per linked model instance.
    /// An entry only hits while the link shows the same document at the same placement,
    /// so a reloaded or moved link is recomputed.
    /// </summary>
    public static class ContextGeometryCache
    {
        /// <summary>
        /// Entries are keyed by host document and instance id. The link document and placement
        /// captured at Store time are kept so that a later lookup can reject a stale entry.
        /// </summary>
        private static readonly Dictionary<(Document, ElementId), (Document linkDoc, XYZ[] placement, List<Solid> solids)> _cache = new();
        private static readonly object _lock = new object();
        /// <summary>
        /// The counters are guarded by _lock and accumulate for the whole session.
        /// </summary>
        private static int _hits;
        private static int _misses;

        public static bool TryGetCached(RevitLinkInstance linkInstance, out List<Solid>? solids)
        {
            lock (_lock)
            {
                // All three checks must pass: same key, same link document, and all three
                // placement points within Revit's IsAlmostEqualTo tolerance.
                if (_cache.TryGetValue((linkInstance.Document, linkInstance.Id), out var entry) &&
                    entry.linkDoc.Equals(linkInstance.GetLinkDocument()) &&
                    entry.placement.Zip(GetPlacement(linkInstance), (a, b) => a.IsAlmostEqualTo(b)).All(same => same))
                {
                    _hits++;
                    solids = entry.solids;
                    SimpleLogger.Debug($"[ContextGeometryCache] HIT for link '{linkInstance.Name}' ({solids.Count} solids).");
                    return true;
                }

                // A stale entry also counts as a miss. It stays in the dictionary until Store
                // overwrites it.
                _misses++;
                solids = null;
                return false;
            }
        }

        public static void Store(RevitLinkInstance linkInstance, List<Solid> solids)
        {
            lock (_lock)
            {
                // The list is stored as given. TryGetCached hands back this same instance to every
                // caller.
                _cache[(linkInstance.Document, linkInstance.Id)] = (linkInstance.GetLinkDocument(), GetPlacement(linkInstance), solids);
            }
        }

        public static string GetCacheStats()
        {
            lock (_lock)
            {
                return $"[ContextGeometryCache] {_cache.Count} link(s) cached, {_hits} hit(s), {_misses} miss(es).";
            }
        }

        /// <summary>Images of the origin and the X/Y unit points under the link's total transform.</summary>
        private static XYZ[] GetPlacement(RevitLinkInstance linkInstance)
        {
            // Mapping the origin and the X and Y unit points captures translation, rotation and
            // scaling of the link.
            var transform = linkInstance.GetTotalTransform();
            return new[] { new XYZ(0, 0, 0), new XYZ(1, 0, 0), new XYZ(0, 1, 0) }.Select(transform.OfPoint).ToArray();
        }
    }
}
