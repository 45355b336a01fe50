/*
 * Builds the shared, project-wide analysis context for a Revit document from a selection of rooms.
 * BuildContext gathers the host model's envelope elements, levels and rooms through the collector,
 * finds a ground level and a room adjacency map, and may prebuild a per-room element cache. It
 * then adds solids from loaded linked models and internal context solids from the context
 * analyzer. Geometry for each linked model is looked up in ContextGeometryCache first, and is
 * computed and stored only on a miss. The selected rooms only decide the cache strategy and the
 * elevation cutoff for internal context, and they are not stored in the returned context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Models;
using LUX.UI;
using LUX.Utils;

namespace LUX.Core
{
    public class ProjectContextBuilder
    {
        /// <summary>
        /// All three collaborators are required: the constructor rejects null for each, so later
        /// code uses them without null checks.
        /// </summary>
        private readonly RevitDataCollector _collector;
        private readonly BuildingAnalyzer _buildingAnalyzer;
        private readonly ContextAnalyzer _contextAnalyzer;

        public ProjectContextBuilder(
            RevitDataCollector collector,
            BuildingAnalyzer buildingAnalyzer,
            ContextAnalyzer contextAnalyzer)
        {
            _collector = collector ?? throw new ArgumentNullException(nameof(collector));
            _buildingAnalyzer = buildingAnalyzer ?? throw new ArgumentNullException(nameof(buildingAnalyzer));
            _contextAnalyzer = contextAnalyzer ?? throw new ArgumentNullException(nameof(contextAnalyzer));
        }

        public ProjectAnalysisContext BuildContext(Document doc, List<Room> selectedRooms)
        {
            if (doc == null)
                throw new ArgumentNullException(nameof(doc));
            // An empty selection is rejected here because the Min over room elevations further
            // down would otherwise throw on an empty sequence.
            if (selectedRooms == null || !selectedRooms.Any())
                throw new ArgumentException("At least one room must be selected.", nameof(selectedRooms));

            var sw = Stopwatch.StartNew();
            SimpleLogger.Info("[ProjectContextBuilder] --- Building shared project context ---");

            // ── INTERNAL CONTEXT: project-wide, shared across all analysis targets ──
            // Collect local elements that compose the project's own building envelope
            // (masses, roofs, floors, external walls).
            SimpleLogger.Debug("[ProjectContextBuilder] Collecting project-wide elements...");
            var masses        = _collector.GetAllMasses(doc);
            var roofs         = _collector.GetAllRoofs(doc);
            var floors        = _collector.GetAllFloors(doc);
            var externalWalls = _collector.GetAllExternalWalls(doc);
            var levels        = _collector.GetAllLevels(doc);
            var rooms         = _collector.GetAllRooms(doc);

            // Generic Models participate in the INTERNAL CONTEXT baseline only.
            // Runtime-configurable via AnalysisSettingsView toggle (default = disabled).
            bool includeGenericModels = AnalysisSettingsView.Instance?.CurrentSettings?.IncludeGenericModels ?? false;
            // When the toggle is off, an empty list is used instead, so AnalyzeInternalContext and
            // the returned context still get a non-null collection.
            var contextGenericModels = includeGenericModels
                ? _collector.GetAllGenericModels(doc)
                : new List<Element>();

            SimpleLogger.Info($"[ProjectContextBuilder] Generic Models: " +
                (includeGenericModels ? $"enabled ({contextGenericModels.Count} collected)" : "disabled (skipped)"));

            // Global project analysis
            SimpleLogger.Debug("[ProjectContextBuilder] Running global project analysis...");
            // A null result only logs a warning. That null is still passed to each linked-model
            // analysis and returned in the context, so downstream code must handle a missing
            // ground level.
            Level? groundLevel = _buildingAnalyzer.FindGroundLevel(levels);
            if (groundLevel == null)
                SimpleLogger.Warn(WarningCode.W1003_GroundLevelHeuristicFallback, "Ground level could not be determined.");

            var separationLineIds = _collector.GetAllRoomSeparationLineIds(doc);
            var adjacencyMap = _buildingAnalyzer.BuildRoomAdjacencyMap(rooms, separationLineIds);

            // Adaptive cache strategy decision
            // If < 5 rooms selected, the global room elements cache is skipped
            var roomElementsCache = new Dictionary<ElementId, List<FamilyInstance>>();
            
            // The threshold is inclusive. With 5 selected rooms the cache is built for the whole
            // document. With 4, the empty dictionary created above is what the context carries.
            if (selectedRooms.Count >= 5)
            {
                SimpleLogger.Info($"[ProjectContextBuilder] Strategy A (Cache): {selectedRooms.Count} rooms >= threshold 5. " +
                    "Building global room elements cache...");
                roomElementsCache = _collector.BuildRoomElementsCache(doc);
            }
            else
            {
                SimpleLogger.Info($"[ProjectContextBuilder] Strategy B (Spatial Filter): {selectedRooms.Count} rooms < threshold 5. " +
                    "Skipping global cache — spatial filter will be used per cluster.");
            }

            // External context discovery with geometry cache support
            SimpleLogger.Info("[ProjectContextBuilder] Collecting context from linked models (with cache support)");
            // External context is built before internal context and receives the same, possibly
            // null, ground level for every link.
            var externalBuildingContextSolids = BuildExternalContextWithCache(doc, groundLevel);
            SimpleLogger.Info($"[ProjectContextBuilder] External context complete: {externalBuildingContextSolids.Count} solids (check logs for cache hits/misses)");
            SimpleLogger.Debug(ContextGeometryCache.GetCacheStats());

            // Internal context analysis (project-wide, shared)
            // Use the lowest floor elevation among ALL selected rooms as lowerBoundZ for the internal context filter.
            double lowestFloorElevation = selectedRooms.Min(r => r.Level.Elevation);
            SimpleLogger.Debug($"[ProjectContextBuilder] Internal context filter: using lowest floor elevation = {lowestFloorElevation:F4} ft");
            var (internalBuildingContextSolids, internalWallSolids) =
                _contextAnalyzer.AnalyzeInternalContext(
                    masses, roofs, floors, externalWalls, contextGenericModels, lowestFloorElevation);

            sw.Stop();
            // The elapsed time covers collection, global analysis, optional cache building and
            // both context passes.
            SimpleLogger.Info($"[ProjectContextBuilder] --- Project context built in {sw.Elapsed.TotalSeconds:F2}s ---");

            // Analysis targets (selectedRooms) are intentionally NOT stored in this shared context.
            return new ProjectAnalysisContext(
                groundLevel,
                adjacencyMap,
                externalBuildingContextSolids,
                internalBuildingContextSolids,
                internalWallSolids,
                roofs.AsReadOnly(),
                floors.AsReadOnly(),
                externalWalls.AsReadOnly(),
                rooms.AsReadOnly(),
                roomElementsCache,
                contextGenericModels.AsReadOnly());
        }

        /// <summary>
        /// Collects external building context from linked models using geometry cache.
        /// </summary>
        private List<Solid> BuildExternalContextWithCache(Document doc, Level? groundLevel)
        {
            // Stays empty and is returned as-is when there are no loaded links.
            var allSolids = new List<Solid>();
            
            // Collect all loaded linked documents
            var linkedInstances = new FilteredElementCollector(doc)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>()
                .Where(link => link.GetLinkDocument() != null)
                .ToList();

            // Links whose document is not loaded were filtered out above, so zero here means no
            // usable linked model.
            if (linkedInstances.Count == 0)
            {
                SimpleLogger.Info("[ProjectContextBuilder] No loaded linked models found - external context will be empty");
                return allSolids;
            }

            SimpleLogger.Debug($"[ProjectContextBuilder] Found {linkedInstances.Count} loaded linked model(s)");

            foreach (var linkInstance in linkedInstances)
            {
                // Each link is handled in its own try block. A failure is logged and skipped, so
                // the result holds solids from every link that succeeded. If storing to the cache
                // throws after computing, that link's solids are not added.
                try
                {
                    string linkName = linkInstance.Name;

                    // Try cache first
                    if (ContextGeometryCache.TryGetCached(linkInstance, out var cachedSolids))
                    {
                        // Cache HIT - fast path
                        if (cachedSolids != null)
                            allSolids.AddRange(cachedSolids);
                        // On a hit the link is never recomputed, even when the cached value is
                        // null, so a null entry contributes no solids.
                        continue;
                    }

                    // Cache MISS - compute analysis
                    SimpleLogger.Debug($"[ProjectContextBuilder] Computing external context for link '{linkName}'...");

                    // Reached only on a cache miss. The computed list, which may be empty, is
                    // cached so the next run takes the hit path.
                    var computedSolids = ComputeLinkContextGeometry(linkInstance, groundLevel);
                    
                    // Store in cache for future runs
                    ContextGeometryCache.Store(linkInstance, computedSolids);
                    
                    allSolids.AddRange(computedSolids);
                }
                catch (Exception ex)
                {
                    SimpleLogger.Error($"[ProjectContextBuilder] Failed to process linked model '{linkInstance.Name}': {ex.Message}");
                    // Continue with next link - best effort
                }
            }

            return allSolids;
        }

        /// <summary>
        /// Computes external context for a single linked model.
        /// Extracted to support cache miss path.
        /// </summary>
        private List<Solid> ComputeLinkContextGeometry(RevitLinkInstance linkInstance, Level? groundLevel)
        {
            // Checked again even though the caller already filtered out unloaded links, so this
            // method is self-contained.
            var linkDoc = linkInstance.GetLinkDocument();
            if (linkDoc == null)
            {
                SimpleLogger.Warn($"[ProjectContextBuilder] Link '{linkInstance.Name}' document is null");
                return new List<Solid>();
            }

            // The total transform maps link coordinates into host coordinates. The same transform
            // is paired with every element collected from this link.
            var transform = linkInstance.GetTotalTransform();

            // Collect ONLY Mass, Roofs, Floors from linked model
            var linkedMasses = CollectElementsFromLink(linkDoc, BuiltInCategory.OST_Mass, transform);
            // Only masses, roofs and floors are taken from links. Unlike the host model, walls and
            // generic models are not collected here.
            var linkedRoofs = CollectElementsFromLink(linkDoc, BuiltInCategory.OST_Roofs, transform);
            var linkedFloors = CollectElementsFromLink(linkDoc, BuiltInCategory.OST_Floors, transform);

            SimpleLogger.Debug($"[ProjectContextBuilder] Link '{linkInstance.Name}': {linkedMasses.Count} mass, {linkedRoofs.Count} roofs, {linkedFloors.Count} floors");

            // Link elements carry their transform, so the analyzer can place their geometry in
            // host coordinates. The host's ground level is used as the reference.
            return _contextAnalyzer.AnalyzeContext(linkedMasses, linkedRoofs, linkedFloors, groundLevel);
        }

        /// <summary>
        /// Collects elements from linked document with transform metadata for position compensation.
        /// </summary>
        private List<Tuple<Element, Transform>> CollectElementsFromLink(Document linkDoc, BuiltInCategory category, Transform transform)
        {
            var elements = new List<Tuple<Element, Transform>>();
            // A failure while collecting one category is logged at debug level and gives an empty
            // or partial list. The other categories of the same link are still collected.
            try
            {
                var collector = new FilteredElementCollector(linkDoc)
                    .OfCategory(category)
                    .WhereElementIsNotElementType();

                foreach (var elem in collector)
                {
                    elements.Add(Tuple.Create(elem, transform));
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.Debug($"[ProjectContextBuilder] Failed to collect category {category} from link: {ex.Message}");
            }
            return elements;
        }
    }
}
