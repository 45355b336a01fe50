using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Utils;

namespace LUX.Core
{
    /// <summary>
    /// Utility class for collecting data from Revit documents.
    /// Handles element collection with proper filtering and design option support.
    /// </summary>
    public class RevitDataCollector
    {
        /// <summary>
        /// Maps each room id to the windows and doors that report it as FromRoom or ToRoom. Rooms
        /// with no openings get no key at all, so a lookup by their id finds no entry rather than
        /// an empty list. Only instances outside design options are considered.
        /// </summary>
        public Dictionary<ElementId, List<FamilyInstance>> BuildRoomElementsCache(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Info("[RevitDataCollector] Building room elements cache (windows + doors)...");

            var cache = new Dictionary<ElementId, List<FamilyInstance>>();

            try
            {
                // Create filter for both windows and doors (standalone instances only)
                var categoryFilter = new ElementMulticategoryFilter(new[]
                {
                    BuiltInCategory.OST_Windows,
                    BuiltInCategory.OST_Doors
                });

                // Enumeration is deferred, so the Cast runs inside the foreach below, and any
                // failure surfaces there within the try block.
                var allElements = new FilteredElementCollector(doc)
                    .WherePasses(categoryFilter)
                    .WherePasses(CreateMainModelFilter())
                    .WhereElementIsNotElementType()
                    .Cast<FamilyInstance>();

                int totalElements = 0;
                int mappedElements = 0;

                foreach (var element in allElements)
                {
                    totalElements++;

                    // Map to FromRoom
                    var fromRoom = element.FromRoom;
                    // Rooms with zero area are never keyed. An opening whose only room has no area
                    // is counted in totalElements but appears in no list.
                    if (fromRoom != null && fromRoom.Area > 0)
                    {
                        if (!cache.ContainsKey(fromRoom.Id))
                        {
                            cache[fromRoom.Id] = new List<FamilyInstance>();
                        }
                        cache[fromRoom.Id].Add(element);
                        // mappedElements counts list entries, not elements. A door between two
                        // rooms with area adds two, so 10 such doors give 20 mappings.
                        mappedElements++;
                    }

                    // Map to ToRoom (if different from FromRoom)
                    var toRoom = element.ToRoom;
                    if (toRoom != null && toRoom.Area > 0)
                    {
                        // Avoid double-counting if it's the same room
                        if (toRoom.Id != fromRoom?.Id)
                        {
                            if (!cache.ContainsKey(toRoom.Id))
                            {
                                cache[toRoom.Id] = new List<FamilyInstance>();
                            }
                            cache[toRoom.Id].Add(element);
                            mappedElements++;
                        }
                    }
                }

                SimpleLogger.Info($"[RevitDataCollector] Room elements cache built: {totalElements} elements scanned, " +
                                 $"{mappedElements} mappings created across {cache.Count} rooms");

                return cache;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to build room elements cache: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                // A bare throw keeps the original stack trace after logging. Every collector in
                // this class logs and rethrows the same way.
                throw;
            }
        }

        /// <summary>
        /// Collects all roofs from the main model (not from design options).
        /// </summary>
        public List<Element> GetAllRoofs(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Debug("[RevitDataCollector] Collecting all roofs from main model...");

            try
            {
                var roofs = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Roofs)
                    .WherePasses(CreateMainModelFilter())
                    .WhereElementIsNotElementType()
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {roofs.Count} roofs in main model");
                return roofs;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect roofs: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all floors from the main model (design option ID = -1).
        /// </summary>
        public List<Element> GetAllFloors(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Debug("[RevitDataCollector] Collecting all floors from main model...");

            try
            {
                var floors = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Floors)
                    .WherePasses(CreateMainModelFilter())
                    .WhereElementIsNotElementType()
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {floors.Count} floors in main model");
                return floors;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect floors: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all mass elements from the main model (design option ID = -1).
        /// </summary>
        public List<Element> GetAllMasses(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Debug("[RevitDataCollector] Collecting all masses from main model...");

            try
            {
                var masses = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Mass)
                    .WherePasses(CreateMainModelFilter())
                    .WhereElementIsNotElementType()
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {masses.Count} masses in main model");
                return masses;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect masses: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all external walls from the main model.
        /// Only collects walls whose WallType has "Exterior" function (Type Parameter: Function = 1).
        /// </summary>
        public List<Element> GetAllExternalWalls(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Debug("[RevitDataCollector] Collecting external walls from main model...");

            try
            {
                // Step 1: Find all WallTypes with Exterior function
                // Type Parameter: Function = 1 means "Exterior"
                var exteriorWallTypeIds = new FilteredElementCollector(doc)
                    .OfClass(typeof(WallType))
                    .Cast<WallType>()
                    .Where(wt => wt.get_Parameter(BuiltInParameter.FUNCTION_PARAM)?.AsInteger() == 1)
                    .Select(wt => wt.Id)
                    .ToList();

                // Types without a Function parameter yield null, which never equals 1, so they are
                // left out. When no type qualifies, an empty list is returned instead of building
                // an OR filter with no members.
                if (!exteriorWallTypeIds.Any())
                {
                    SimpleLogger.Info("[RevitDataCollector] No WallTypes with 'Exterior' function found in the project");
                    return new List<Element>();
                }

                // Step 2: Build filter to collect only walls with these WallTypes
                var typeIdProvider = new ParameterValueProvider(new ElementId(BuiltInParameter.ELEM_TYPE_PARAM));
                // One ElementParameterFilter per exterior type compares the wall's type id
                // (ELEM_TYPE_PARAM) with that type. ORed together they match a wall of any of
                // them, so three exterior types give three rules.
                IList<ElementFilter> filterList = new List<ElementFilter>();

                foreach (var wallTypeId in exteriorWallTypeIds)
                {
                    FilterElementIdRule wallTypeElemIdRule = new FilterElementIdRule(
                        typeIdProvider,
                        new FilterNumericEquals(),
                        wallTypeId);
                    filterList.Add(new ElementParameterFilter(wallTypeElemIdRule));
                }

                // Walls inside design options are excluded here even when their type is exterior.
                var wallTypeRuleFilter = new LogicalAndFilter(
                    new LogicalOrFilter(filterList),
                    CreateMainModelFilter()
                );

                // Step 3: Collect walls with Exterior WallTypes
                var wallsCollector = new FilteredElementCollector(doc);
                var externalWalls = wallsCollector
                    .OfCategory(BuiltInCategory.OST_Walls)
                    .WhereElementIsNotElementType()
                    .WherePasses(wallTypeRuleFilter)
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {externalWalls.Count} external walls in main model");
                return externalWalls;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect external walls: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all levels from the document.
        /// </summary>
        public List<Level> GetAllLevels(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            try
            {
                // Levels are not filtered by design option, unlike the model elements collected
                // elsewhere in this class.
                var levels = new FilteredElementCollector(doc)
                    .OfClass(typeof(Level))
                    .WhereElementIsNotElementType()
                    .Cast<Level>()
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {levels.Count} levels");
                return levels;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect levels: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all rooms from the main model with area > 0 (placed rooms, not unplaced).
        /// </summary>
        public List<Room> GetAllRooms(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            try
            {
                // Rooms are not restricted to the main model. The area test runs in memory after
                // collection, and rooms reporting zero area are dropped.
                var rooms = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .WhereElementIsNotElementType()
                    .Cast<Room>()
                    .Where(r => r.Area > 0)
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {rooms.Count} placed rooms with area > 0");
                return rooms;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect rooms: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all room separation lines from the document.
        /// Room separation lines (OST_RoomSeparationLines) are lines drawn in Floor Plans
        /// that divide rooms into sub-areas.
        /// </summary>
        /// <returns>HashSet of ElementIds for room separation lines.</returns>
        public HashSet<ElementId> GetAllRoomSeparationLineIds(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Debug("[RevitDataCollector] Collecting all room separation line IDs...");

            try
            {
                // Only ids are returned, in a HashSet, so callers can test membership in constant
                // time. Separation lines in design options are included.
                var separationLines = new HashSet<ElementId>(
                    new FilteredElementCollector(doc)
                        .OfCategory(BuiltInCategory.OST_RoomSeparationLines)
                        .WhereElementIsNotElementType()
                        .ToElementIds()
                );

                SimpleLogger.Debug($"[RevitDataCollector] Found {separationLines.Count} room separation lines");
                return separationLines;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect room separation line IDs: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects elements from all linked Revit documents with their transforms.
        /// Returns a list of tuples: (Element, Transform) where Transform is the link's total transform.
        /// </summary>
        /// <param name="doc">The host Revit document</param>
        /// <param name="category">The category to collect from links</param>
        /// <returns>List of tuples containing element and its link transform</returns>
        public List<Tuple<Element, Transform>> GetLinkedElements(Document doc, BuiltInCategory category)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            var linkedElements = new List<Tuple<Element, Transform>>();

            SimpleLogger.Debug($"[RevitDataCollector] Collecting {category} from linked models...");

            try
            {
                // Get all Revit link instances in the document
                var linkInstances = new FilteredElementCollector(doc)
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>()
                    .ToList();

                // Each link is handled in its own try block, so a failing link is logged and
                // skipped while the rest are still collected. The outer handler only covers
                // finding the link instances. Two instances of the same linked file return the
                // same elements twice, each paired with its own transform.
                foreach (var linkInstance in linkInstances)
                {
                    try
                    {
                        Document linkDoc = linkInstance.GetLinkDocument();
                        // An unloaded link has no document. It is reported as a warning and
                        // contributes nothing.
                        if (linkDoc == null)
                        {
                            SimpleLogger.Warn(WarningCode.W1004_LinkedFileMissing,
                                $"Link '{linkInstance.Name}' is not loaded or document is null");
                            continue;
                        }

                        // Get the total transform (combines link instance transform + shared coordinate system)
                        Transform linkTransform = linkInstance.GetTotalTransform();

                        // Collect elements from the link
                        var elements = new FilteredElementCollector(linkDoc)
                            .OfCategory(category)
                            .WhereElementIsNotElementType();

                        int elementCount = 0;
                        // Elements stay in the linked document's coordinates, and all elements of
                        // one link share the same Transform object. No main-model filter is
                        // applied here, so elements in the link's design options are included as
                        // well.
                        foreach (var element in elements)
                        {
                            // Store element with its transform
                            linkedElements.Add(new Tuple<Element, Transform>(element, linkTransform));
                            elementCount++;
                        }

                        // Links with no elements of the requested category produce no per-link log
                        // line.
                        if (elementCount > 0)
                        {
                            SimpleLogger.Debug($"[RevitDataCollector] Found {elementCount} {category} elements in link '{linkInstance.Name}'");
                        }
                    }
                    catch (Exception ex)
                    {
                        SimpleLogger.Error($"[RevitDataCollector] Error processing link '{linkInstance.Name}': {ex.Message}");
                        SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                    }
                }

                SimpleLogger.Debug($"[RevitDataCollector] Total {linkedElements.Count} {category} elements collected from all links");
                return linkedElements;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Fatal error collecting linked {category} elements: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Collects all generic model elements from the main model.
        /// </summary>
        /// <param name="doc">The Revit document</param>
        /// <returns>List of generic model elements</returns>
        public List<Element> GetAllGenericModels(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            SimpleLogger.Debug("[RevitDataCollector] Collecting all generic models from main model...");

            try
            {
                var genericModels = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_GenericModel)
                    .WherePasses(CreateMainModelFilter())
                    .WhereElementIsNotElementType()
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Found {genericModels.Count} generic models in main model");
                return genericModels;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed to collect generic models: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        // ==================== LINKED ELEMENT COLLECTION HELPERS ====================
        // These methods collect elements from linked documents with coordinate transforms

        /// <summary>
        /// Collects all mass elements from all linked documents with coordinate transforms.
        /// </summary>
        public List<Tuple<Element, Transform>> GetAllLinkedMass(Document doc)
        {
            return GetLinkedElements(doc, BuiltInCategory.OST_Mass);
        }

        /// <summary>
        /// Collects all roof elements from all linked documents with coordinate transforms.
        /// </summary>
        public List<Tuple<Element, Transform>> GetAllLinkedRoofs(Document doc)
        {
            return GetLinkedElements(doc, BuiltInCategory.OST_Roofs);
        }

        /// <summary>
        /// Collects all floor elements from all linked documents with coordinate transforms.
        /// </summary>
        public List<Tuple<Element, Transform>> GetAllLinkedFloors(Document doc)
        {
            return GetLinkedElements(doc, BuiltInCategory.OST_Floors);
        }

        /// <summary>
        /// Collects Windows and Doors that belong to rooms in the provided cluster.
        /// STRATEGY B: Uses Bounding Box spatial filter (BoundingBoxIntersectsFilter)
        /// to find the openings within the spatial extent of the cluster:
        ///   1. Create a single BoundingBox encompassing ALL cluster rooms (min/max union)
        ///   2. Apply BoundingBoxIntersectsFilter to capture spatially contained elements
        ///   3. Combine with category + design option filters
        ///   4. Keep only elements whose FromRoom or ToRoom is one of the cluster rooms
        /// Returns an empty list if no bounding boxes are available.
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="clusterRooms">List of rooms to collect elements for (merged cluster)</param>
        /// <returns>List of FamilyInstance objects (Windows & Doors) found within the mega-bbox</returns>
        public List<FamilyInstance> GetElementsForRoomsWithSpatialFilter(
            Document doc,
            List<Room> clusterRooms)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc), "[RevitDataCollector] Document cannot be null");
            }

            // Throws for a null or empty list. An empty result is kept for the case where no room
            // yields a bounding box.
            if (clusterRooms == null || !clusterRooms.Any())
            {
                throw new ArgumentException("[RevitDataCollector] clusterRooms cannot be null or empty", nameof(clusterRooms));
            }

            SimpleLogger.Debug($"[RevitDataCollector] Strategy B: Building Mega-BoundingBox for {clusterRooms.Count} room(s)...");

            try
            {
                // Step 1: Create mega-bbox as union of all cluster rooms
                double minX = double.MaxValue;
                // Extents start at the opposite extremes so the first real box replaces them.
                // double.MinValue is the most negative double, not the smallest positive one.
                double minY = double.MaxValue;
                double minZ = double.MaxValue;
                double maxX = double.MinValue;
                double maxY = double.MinValue;
                double maxZ = double.MinValue;

                foreach (var room in clusterRooms)
                {
                    // Passing null asks for the model box, independent of any view. A room without
                    // one is skipped, and the other rooms still form the box.
                    BoundingBoxXYZ roomBbox = room.get_BoundingBox(null);
                    if (roomBbox == null)
                    {
                        SimpleLogger.Warn(WarningCode.W1005_NoBoundingBox,
                            $"Room '{room.Number}' (ID: {room.Id}) has no bounding box, skipping in Mega-BBox calculation");
                        continue;
                    }

                    // Update mega-bbox extents
                    minX = Math.Min(minX, roomBbox.Min.X);
                    minY = Math.Min(minY, roomBbox.Min.Y);
                    minZ = Math.Min(minZ, roomBbox.Min.Z);
                    maxX = Math.Max(maxX, roomBbox.Max.X);
                    maxY = Math.Max(maxY, roomBbox.Max.Y);
                    maxZ = Math.Max(maxZ, roomBbox.Max.Z);
                }

                // Check if we found at least one valid bbox
                if (minX == double.MaxValue)
                {
                    // minX keeps its starting value only when every room was skipped for lacking a
                    // bounding box, so checking one coordinate is enough to detect that case.
                    SimpleLogger.Warn(WarningCode.W1005_NoBoundingBox,
                        "[RevitDataCollector] No valid bounding boxes found for any cluster room");
                    return new List<FamilyInstance>();
                }

                // Add small buffer (1.0 feet) to ensure edge-touching openings are included
                double buffer = 1.0;
                // The 1.0 ft margin (Revit internal units) widens the box on every side. Rooms
                // spanning X 0 to 20 and 15 to 40 give an outline from -1 to 41, so openings lying
                // on a boundary face still intersect.
                XYZ megaMin = new XYZ(minX - buffer, minY - buffer, minZ - buffer);
                XYZ megaMax = new XYZ(maxX + buffer, maxY + buffer, maxZ + buffer);

                Outline megaOutline = new Outline(megaMin, megaMax);
                SimpleLogger.Debug($"[RevitDataCollector] Mega-BBox: Min({megaMin.X:F2}, {megaMin.Y:F2}, {megaMin.Z:F2}) " +
                                  $"Max({megaMax.X:F2}, {megaMax.Y:F2}, {megaMax.Z:F2})");

                // Step 2: Build combined filter with spatial constraint
                BoundingBoxIntersectsFilter bboxFilter = new BoundingBoxIntersectsFilter(megaOutline);

                // Filter by category (Doors or Windows)
                ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(new[]
                {
                    BuiltInCategory.OST_Windows,
                    BuiltInCategory.OST_Doors
                });

                // Combine all filters: bbox spatial constraint + category + design option
                var combinedFilter = new LogicalAndFilter(new List<ElementFilter>
                {
                    bboxFilter,
                    categoryFilter,
                    CreateMainModelFilter()
                });

                // Step 3: Collect elements within mega-bbox
                var mainCollector = new FilteredElementCollector(doc);
                // The bounding-box filter only compares element extents with the outline, so
                // candidates can belong to rooms outside the cluster. For example, two rooms far
                // apart produce one box spanning the gap, and every opening in between is a
                // candidate until the room check below.
                var candidateElements = mainCollector
                    .WherePasses(combinedFilter)
                    .WhereElementIsNotElementType()
                    .Cast<FamilyInstance>()
                    .ToList();

                SimpleLogger.Debug($"[RevitDataCollector] Strategy B spatial query: {candidateElements.Count} candidates found");

                // Step 4: Post-filter to ensure FromRoom/ToRoom association
                // Elements must be associated with a cluster room
                // to prevent double-processing between Room Cluster and Envelope selection paths
                var clusterRoomIds = new HashSet<ElementId>(clusterRooms.Select(r => r.Id));

                // An opening is kept when its FromRoom or ToRoom is a cluster room. A door between
                // a cluster room and a room outside the cluster therefore stays. Openings that
                // only sit inside the box, or that have no room on either side, are dropped. The
                // result is always a subset of the candidates.
                var finalElements = candidateElements.Where(fi =>
                {
                    var fromRoomId = fi.FromRoom?.Id;
                    var toRoomId = fi.ToRoom?.Id;

                    // Element passes if at least one of its rooms is in our cluster
                    bool hasFromRoom = fromRoomId != null && clusterRoomIds.Contains(fromRoomId);
                    bool hasToRoom = toRoomId != null && clusterRoomIds.Contains(toRoomId);

                    return hasFromRoom || hasToRoom;
                }).ToList();

                // Never negative, because finalElements is filtered from candidateElements.
                int filteredOutCount = candidateElements.Count - finalElements.Count;
                if (filteredOutCount > 0)
                {
                    SimpleLogger.Debug($"[RevitDataCollector] Post-filter removed {filteredOutCount} element(s) " +
                                      $"with no FromRoom/ToRoom association to cluster rooms");
                }

                SimpleLogger.Info($"[RevitDataCollector] Strategy B complete: {finalElements.Count} windows/doors found " +
                                  $"within Mega-BoundingBox of {clusterRooms.Count} room(s) " +
                                  $"({candidateElements.Count} spatial candidates, {filteredOutCount} filtered out)");

                return finalElements;
            }
            catch (Exception ex)
            {
                SimpleLogger.Error($"[RevitDataCollector] Failed spatial filter collection: {ex.Message}");
                SimpleLogger.Debug($"[RevitDataCollector] Stack trace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Creates a filter that passes only elements of the main model (not in any design option).
        /// </summary>
        private static ElementDesignOptionFilter CreateMainModelFilter()
        {
            // InvalidElementId selects the main model: only elements that belong to no design
            // option pass, so elements in a primary option are excluded as well.
            return new ElementDesignOptionFilter(ElementId.InvalidElementId);
        }
    }
}
