/*
 * Holds project-wide data gathered once for analysis (ground level, room adjacency, context solids
 * and element lists) and lazily filled lookups keyed by ElementId. The constructor swaps every
 * null collection argument for an empty one, so only GroundLevel can be null afterwards. The
 * per-room family instance cache is passed in, while the window and door type caches start empty
 * and grow through matching Get/Store pairs. A Get miss returns null, which leaves the caller to
 * compute the data and store it. Rejected door types keep their reason text, so a later lookup can
 * report why a type was skipped.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Models;

public class ProjectAnalysisContext
{
    public Level? GroundLevel { get; }
    public Dictionary<ElementId, HashSet<ElementId>> RoomAdjacencyMap { get; }
    public List<Solid> ExternalContextGeometry { get; }
    public List<Solid> InternalContextGeometry { get; }
    public List<(Solid solid, Wall wall)> InternalWallSolids { get; }
    public IReadOnlyList<Element> AllRoofs { get; }
    public IReadOnlyList<Element> AllFloors { get; }
    public IReadOnlyList<Element> AllExternalWalls { get; }
    public IReadOnlyList<Room> AllRooms { get; }
    public IReadOnlyList<Element> AllGenericModels { get; }
    public bool UseGlobalCache { get; }
    public DateTime CreatedAt { get; }
    /// <summary>
    /// Keyed by room ElementId and read only through GetCachedElementsForRoom.
    /// </summary>
    private readonly Dictionary<ElementId, List<FamilyInstance>> _roomElementsCache;
    private readonly Dictionary<ElementId, CachedOpeningTypeData> _windowTypeCache = new();
    private readonly Dictionary<ElementId, CachedOpeningTypeData> _doorTypeCache = new();
    /// <summary>
    /// Maps a door type id to its rejection reason; registering the same id again overwrites the
    /// earlier reason.
    /// </summary>
    private readonly Dictionary<ElementId, string> _rejectedDoorTypes = new();

    public ProjectAnalysisContext(
        Level? groundLevel,
        Dictionary<ElementId, HashSet<ElementId>> roomAdjacencyMap,
        List<Solid> externalContextGeometry,
        List<Solid> internalContextGeometry,
        List<(Solid, Wall)> internalWallSolids,
        IReadOnlyList<Element> allRoofs,
        IReadOnlyList<Element> allFloors,
        IReadOnlyList<Element> allExternalWalls,
        IReadOnlyList<Room> allRooms,
        Dictionary<ElementId, List<FamilyInstance>> roomElementsCache,
        IReadOnlyList<Element>? allGenericModels = null)
    {
        GroundLevel = groundLevel;
        // Each null argument becomes an empty collection, so consumers can enumerate these
        // properties without null checks.
        RoomAdjacencyMap = roomAdjacencyMap ?? new Dictionary<ElementId, HashSet<ElementId>>();
        ExternalContextGeometry = externalContextGeometry ?? new List<Solid>();
        InternalContextGeometry = internalContextGeometry ?? new List<Solid>();
        InternalWallSolids = internalWallSolids ?? new List<(Solid, Wall)>();
        AllRoofs = allRoofs ?? Array.Empty<Element>();
        AllFloors = allFloors ?? Array.Empty<Element>();
        AllExternalWalls = allExternalWalls ?? Array.Empty<Element>();
        AllRooms = allRooms ?? Array.Empty<Room>();
        AllGenericModels = allGenericModels ?? Array.Empty<Element>();
        _roomElementsCache = roomElementsCache ?? new Dictionary<ElementId, List<FamilyInstance>>();
        // Evaluated once, here. A non-null dictionary is stored by reference, so entries added to
        // it later are still found by lookups, but this flag stays false if it started empty.
        UseGlobalCache = _roomElementsCache.Count > 0;
        // Local time from DateTime.Now, not UTC.
        CreatedAt = DateTime.Now;
    }

    public List<Solid> GetAllContextSolids()
    {
        // The capacity is preset to the sum of the three counts. Each call builds a new list in
        // the order external, internal, wall solids, so changing the result does not affect the
        // context.
        List<Solid> combined = new(ExternalContextGeometry.Count + InternalContextGeometry.Count + InternalWallSolids.Count);
        combined.AddRange(ExternalContextGeometry);
        combined.AddRange(InternalContextGeometry);
        // Only the solid of each pair is added; the Wall it came from is dropped.
        combined.AddRange(InternalWallSolids.Select(w => w.solid));
        return combined;
    }

    public List<Element> GetCachedElementsForRoom(Room room)
    {
        // A null room throws, while a room with no cache entry yields an empty list rather than
        // null.
        if (room == null)
            throw new ArgumentNullException(nameof(room), "Room cannot be null");

        // Cast builds a fresh List<Element> on every call, so callers may modify it freely.
        return _roomElementsCache.TryGetValue(room.Id, out List<FamilyInstance> elements)
            ? elements.Cast<Element>().ToList()
            : new List<Element>();
    }

    public CachedOpeningTypeData? GetCachedWindowType(ElementId typeId)
        => _windowTypeCache.TryGetValue(typeId, out CachedOpeningTypeData data) ? data : null;

    /// <summary>
    /// The indexer replaces any data already stored for this type id.
    /// </summary>
    public void StoreWindowTypeCache(ElementId typeId, CachedOpeningTypeData data)
        => _windowTypeCache[typeId] = data;

    public CachedOpeningTypeData? GetCachedDoorType(ElementId typeId)
        => _doorTypeCache.TryGetValue(typeId, out CachedOpeningTypeData data) ? data : null;

    public void StoreDoorTypeCache(ElementId typeId, CachedOpeningTypeData data)
        => _doorTypeCache[typeId] = data;

    public bool IsDoorTypeRejected(ElementId typeId, out string reason)
    {
        if (_rejectedDoorTypes.TryGetValue(typeId, out string cachedReason))
        {
            reason = cachedReason;
            return true;
        }
        // On a miss, reason is set to an empty string rather than null.
        reason = string.Empty;
        return false;
    }

    public void RegisterRejectedDoorType(ElementId typeId, string reason)
        => _rejectedDoorTypes[typeId] = reason;
}
