using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using LUX.Utils;

namespace LUX.Core;

/// <summary>
/// BuildingAnalyzer - Spatial and Semantic Invariants Enforcer for Luminaire Schedule V4.1
/// 
/// Architecture:
/// - FindGroundLevel: Detects the ground level using a Dual-Tiered Pattern Engine.
/// - BuildRoomAdjacencyMap: Identifies connectivity through shared boundary elements.
/// - GetConnectedRoomCluster: Performs BFS to isolate the logical space.
/// 
/// </summary>
public class BuildingAnalyzer
{
    /// <summary>
    /// Determines the ground level element using a Dual-Tiered Pattern Engine (TIER 1 and TIER 2).
    /// Uses pre-compiled regex patterns for best performance.
    /// </summary>
    public Level? FindGroundLevel(IReadOnlyCollection<Level>? allLevels)
    {
        try
        {
            if (allLevels == null || allLevels.Count == 0)
            {
                // Empty input logs W1001 with no detail and returns null. The catch below also
                // returns null, so callers must handle null on both paths.
                SimpleLogger.Warn(WarningCode.W1001_GroundLevelNotFound, "");
                return null;
            }

            SimpleLogger.Debug($"[BuildingAnalyzer] Ground level search started: {allLevels.Count} levels to evaluate.");

            // TIER 1: High-precision patterns using pre-compiled regex
            foreach (var (patternString, compiledRegex) in Constants.GroundLevelDetection.Tier1Patterns)
            {
                // Patterns are tried in list order, and the first pattern that matches any level
                // decides. A later pattern that would give a unique match is never reached.
                var matches = allLevels.Where(l => compiledRegex.IsMatch(l.Name)).ToList();

                if (matches.Count == 1)
                {
                    var groundLevel = matches[0];
                    SimpleLogger.Info($"[BuildingAnalyzer] Ground level identified: '{groundLevel.Name}' at {groundLevel.Elevation:F2} ft (Tier 1: {patternString}).");
                    return groundLevel;
                }

                // Several matches do not fall through to the next pattern or tier. They are
                // settled here by ResolveAmbiguity.
                if (matches.Count > 1)
                {
                    SimpleLogger.Warn(WarningCode.W1002_MultipleGroundLevels, $"Tier 1 pattern '{patternString}' matched {matches.Count} levels.");
                    var resolved = ResolveAmbiguity(matches);
                    SimpleLogger.Info($"[BuildingAnalyzer] Ambiguity resolved: '{resolved.Name}' (shortest name: {resolved.Name.Length} chars, elevation: {resolved.Elevation:F2} ft).");
                    return resolved;
                }
            }

            // TIER 2: Fallback patterns using pre-compiled regex
            foreach (var (patternString, compiledRegex) in Constants.GroundLevelDetection.Tier2Patterns)
            {
                // Reached only when no Tier 1 pattern matched any level name.
                var matches = allLevels.Where(l => compiledRegex.IsMatch(l.Name)).ToList();

                if (matches.Count == 1)
                {
                    var groundLevel = matches[0];
                    SimpleLogger.Info($"[BuildingAnalyzer] Ground level identified: '{groundLevel.Name}' at {groundLevel.Elevation:F2} ft (Tier 2: {patternString}).");
                    return groundLevel;
                }

                if (matches.Count > 1)
                {
                    SimpleLogger.Warn(WarningCode.W1002_MultipleGroundLevels, $"Tier 2 pattern '{patternString}' matched {matches.Count} levels.");
                    var resolved = ResolveAmbiguity(matches);
                    SimpleLogger.Info($"[BuildingAnalyzer] Ambiguity resolved: '{resolved.Name}' (shortest name, closest to elevation 0).");
                    return resolved;
                }
            }

            // HEURISTIC FALLBACK: Lowest absolute elevation
            var heuristicFallback = allLevels.OrderBy(l => Math.Abs(l.Elevation)).First();
            SimpleLogger.Warn(WarningCode.W1003_GroundLevelHeuristicFallback, $"Selected: '{heuristicFallback.Name}' (Elevation: {heuristicFallback.Elevation:F2} ft)");
            return heuristicFallback;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[BuildingAnalyzer] Error determining ground level: {ex.Message}");
            SimpleLogger.Debug($"[BuildingAnalyzer] Stack trace: {ex.StackTrace}");
            return null;
        }
    }

    /// <summary>
    /// Resolves ambiguity when multiple levels match a pattern.
    /// Prioritizes: shortest name first, then closest to elevation 0.
    /// </summary>
    private static Level ResolveAmbiguity(List<Level> matches)
    {
        // Name length wins over elevation. A 2-character name at 12 ft beats a 5-character name at
        // 0 ft, and elevation only breaks ties in length.
        return matches
            .OrderBy(l => l.Name.Length)           // Most specific = shortest
            .ThenBy(l => Math.Abs(l.Elevation))    // Closest to ground
            .First();
    }

    /// <summary>
    /// Builds an adjacency map based exclusively on visible 'Room Separation Lines'.
    /// This ensures that the computed clusters match the visual partitions in Revit's Plan Views.
    /// </summary>
    public Dictionary<ElementId, HashSet<ElementId>> BuildRoomAdjacencyMap(
        IReadOnlyCollection<Room>? allRooms,
        HashSet<ElementId>? separationLineIds)
    {
        // This is created outside the try so that the catch returns whatever was filled so far.
        // After a mid-build failure, that can be a partial map.
        var adjacencyMap = new Dictionary<ElementId, HashSet<ElementId>>();

        try
        {
            if (allRooms == null || allRooms.Count == 0)
            {
                SimpleLogger.Warn(WarningCode.W1201_NoRoomsProvided, "[BuildingAnalyzer] No rooms");
                return adjacencyMap;
            }

            if (separationLineIds == null || separationLineIds.Count == 0)
            {
                SimpleLogger.Warn("[BuildingAnalyzer] No room separation lines provided. All rooms will be isolated.");
                // Every room still gets an empty set, so later lookups by room id always find an
                // entry.
                foreach (var room in allRooms)
                {
                    adjacencyMap[room.Id] = [];
                }
                return adjacencyMap;
            }

            // Correct way to get Document: via the Room element which inherits from SpatialElement -> Element
            var doc = allRooms.FirstOrDefault()?.Document;
            if (doc == null)
            {
                SimpleLogger.Error("[BuildingAnalyzer] Could not retrieve Document from rooms.");
                
                return adjacencyMap;
            }

            SimpleLogger.Debug("[BuildingAnalyzer] Building adjacency map...");

            // One default options instance is reused for every room's boundary query.
            var boundaryOptions = new SpatialElementBoundaryOptions();
            
            // Track which rooms touch each separation line
            var lineToRooms = new Dictionary<ElementId, List<Room>>();

            // Step 1: Identify which rooms touch which separation lines
            foreach (var room in allRooms)
            {
                try
                {
                    // If this throws, the room is logged and skipped. It still gets an empty entry
                    // in Step 2, so it ends up isolated rather than missing.
                    var boundarySegments = room.GetBoundarySegments(boundaryOptions);
                    if (boundarySegments == null) continue;

                    foreach (var segmentGroup in boundarySegments)
                    {
                        foreach (var segment in segmentGroup)
                        {
                            var elementId = segment.ElementId;

                            // Check if this segment is part of a Room Separation Line
                            if (elementId != ElementId.InvalidElementId && separationLineIds.Contains(elementId))
                            {
                                if (!lineToRooms.ContainsKey(elementId))
                                {
                                    lineToRooms[elementId] = [];
                                }
                                // A room that touches one line with several segments is added more
                                // than once. The HashSet in Step 3 absorbs the duplicates.
                                lineToRooms[elementId].Add(room);
                            }
                        }
                    }
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
                {
                    SimpleLogger.Debug($"[BuildingAnalyzer] Room {room.Number} (ID: {room.Id}): {ex.Message}");
                }
                catch (Exception ex)
                {
                    SimpleLogger.Error($"[BuildingAnalyzer] Unexpected error processing room {room.Number}: {ex.Message}");
                    SimpleLogger.Debug($"[BuildingAnalyzer] Stack trace: {ex.StackTrace}");
                }
            }

            // Step 2: Build adjacency map based on separation lines
            // Initialize empty adjacency for all rooms
            foreach (var room in allRooms)
            {
                // This runs after Step 1 so that rooms whose boundary query failed still appear in
                // the map.
                adjacencyMap[room.Id] = [];
            }

            // Step 3: Connect all rooms that share the same separation line
            foreach (var roomsOnLine in lineToRooms.Values.Where(list => list.Count > 1))
            {
                foreach (var room1 in roomsOnLine)
                {
                    foreach (var room2 in roomsOnLine)
                    {
                        if (room1.Id != room2.Id)
                        {
                            // The indexer cannot miss, because every room in lineToRooms comes
                            // from allRooms and was initialised in Step 2.
                            adjacencyMap[room1.Id].Add(room2.Id);
                        }
                    }
                }
            }

            SimpleLogger.Debug($"[BuildingAnalyzer] Adjacency map completed: {adjacencyMap.Count} rooms indexed.");
            return adjacencyMap;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[BuildingAnalyzer] Fatal error building adjacency map: {ex.Message}");
            SimpleLogger.Debug($"[BuildingAnalyzer] Stack trace: {ex.StackTrace}");
            return adjacencyMap;
        }
    }

    /// <summary>
    /// Performs Breadth-First Search (BFS) to find all rooms reachable via separation lines.
    /// </summary>
    public List<Room> GetConnectedRoomCluster(
        Room? selectedRoom,
        Dictionary<ElementId, HashSet<ElementId>>? adjacencyMap,
        IReadOnlyCollection<Room>? allRooms)
    {
        // A null scope lets the search cross any room in the map.
        return GetConnectedRoomCluster(selectedRoom, adjacencyMap, allRooms, null);
    }

    /// <summary>
    /// Performs Breadth-First Search (BFS) to find all rooms reachable via separation lines, optionally constrained to a scope of rooms (such as the same level).
    /// </summary>
    public List<Room> GetConnectedRoomCluster(
        Room? selectedRoom,
        Dictionary<ElementId, HashSet<ElementId>>? adjacencyMap,
        IReadOnlyCollection<Room>? allRooms,
        IReadOnlyCollection<Room>? scopeRooms)
    {
        // This is declared outside the try so that the catch can return the rooms found so far,
        // plus the selected room.
        var result = new List<Room>();

        try
        {
            if (selectedRoom == null)
            {
                SimpleLogger.Warn(WarningCode.W1201_NoRoomsProvided, "[BuildingAnalyzer] Room is null");
                return result;
            }

            if (adjacencyMap == null || adjacencyMap.Count == 0)
            {
                // Without a map, the selected room is treated as isolated.
                SimpleLogger.Debug("[BuildingAnalyzer] Adjacency map is empty. Returning single room.");
                result.Add(selectedRoom);
                return result;
            }

            // allRooms must be non-null here despite its nullable type. A null value, or duplicate
            // ids in ToDictionary, throws and falls to the catch, which returns at least the
            // selected room.
            var roomLookup = allRooms!.ToDictionary(r => r.Id);
            var scopeIds = scopeRooms != null ? new HashSet<ElementId>(scopeRooms.Select(r => r.Id)) : null;
            var visited = new HashSet<ElementId>();
            var queue = new Queue<ElementId>();

            queue.Enqueue(selectedRoom.Id);
            // Rooms are marked visited when enqueued, not when dequeued, so each id is queued at
            // most once.
            visited.Add(selectedRoom.Id);

            while (queue.Count > 0)
            {
                var currentId = queue.Dequeue();

                // An id missing from allRooms is dropped, and its neighbours are not explored
                // through it.
                if (!roomLookup.TryGetValue(currentId, out var currentRoom) || currentRoom == null)
                {
                    SimpleLogger.Warn($"[BuildingAnalyzer] Room with ID {currentId} not found in lookup. Skipping.");
                    continue;
                }

                // The result is in BFS order with the selected room first. The selected room is
                // never scope-checked, so it is included even when it is outside scopeRooms.
                result.Add(currentRoom);

                if (adjacencyMap.TryGetValue(currentId, out var neighbors) && neighbors != null)
                {
                    foreach (var neighborId in neighbors)
                    {
                        if (!visited.Contains(neighborId))
                        {
                            // SCOPE CHECK: Only traverse if the neighbor is in the allowed scope
                            if (scopeIds == null || scopeIds.Contains(neighborId))
                            {
                                visited.Add(neighborId);
                                queue.Enqueue(neighborId);
                            }
                        }
                    }
                }
            }

            SimpleLogger.Debug($"[BuildingAnalyzer] Cluster detection complete: {result.Count} rooms starting from '{selectedRoom.Number}'.");
            return result;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[BuildingAnalyzer] Error finding cluster: {ex.Message}");
            SimpleLogger.Debug($"[BuildingAnalyzer] Stack trace: {ex.StackTrace}");

            // The check stops the selected room being listed twice when it was already added
            // before the failure.
            if (!result.Contains(selectedRoom!))
            {
                result.Add(selectedRoom!);
            }
            return result;
        }
    }
}
