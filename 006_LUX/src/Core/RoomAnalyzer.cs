/*
 * Builds a RoomData record for a Revit room, or for a merged cluster of rooms, holding its solid,
 * bounding box, floor elevation, heights, adjacent room numbers and boundary polygon. Both public
 * methods go through AnalyzeRoomInternal: the cluster path passes merged geometry and floor
 * elevation as overrides, and the single-room path passes nulls so each value is derived from the
 * room itself. The roof-over-floor height comes from an upward ray cast in the supplied 3D view
 * that can hit only the given roofs and floors. Errors are logged and produce zeros, nulls or
 * partly filled data rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Models;
using LUX.Utils;

namespace LUX.Core;

/// <summary>
/// Analyzes room geometric properties
/// </summary>
public class RoomAnalyzer
{
    /// <summary>
    /// Analyzes a single room to build RoomData.
    /// </summary>
    public RoomData AnalyzeRoom(
        Room room,
        IReadOnlyList<Element> allRoofs,
        IReadOnlyList<Element> allFloors,
        Level? groundLevel,
        View3D view3d,
        Dictionary<ElementId, HashSet<ElementId>> adjacencyMap)
    {
        // The four null overrides make the solid, polygon, bounding box and floor elevation all
        // come from this room's own geometry.
        return AnalyzeRoomInternal(room, null, null, null, null, allRoofs, allFloors, groundLevel, view3d, adjacencyMap);
    }
    
    /// <summary>
    /// Analyzes a merged room cluster (adjacent rooms by wall) as a single unit.
    /// </summary>
    public RoomData AnalyzeRoomCluster(
        RoomCluster? cluster,
        IReadOnlyList<Element> allRoofs,
        IReadOnlyList<Element> allFloors,
        Level? groundLevel,
        View3D view3d,
        Dictionary<ElementId, HashSet<ElementId>> adjacencyMap)
    {
        if (cluster == null)
        {
            SimpleLogger.Error("[RoomAnalyzer] AnalyzeRoomCluster: Cluster is null.");
            // A null cluster yields a RoomData built with a null room and no analysed values.
            return new RoomData(null);
        }

        // The primary room supplies the name, id, location point for the ray origin and the key
        // for the adjacency lookup, so adjacent numbers are those of the primary room only, while
        // the merged solid, polygon, box and elevation replace the per-room values.
        SimpleLogger.Info($"[RoomAnalyzer] AnalyzeRoomCluster: Analyzing cluster '{cluster.CompositeRoomNumber}' with {cluster.AllRooms.Count} rooms.");
        
        // Use the primary room as a base
        var result = AnalyzeRoomInternal(
            cluster.PrimaryRoom, 
            cluster.MergedSolid, 
            cluster.MergedPolygon, 
            cluster.MergedBoundingBox,
            cluster.PrimaryFloorElevation,
            allRoofs,
            allFloors,
            groundLevel,
            view3d,
            adjacencyMap);
            
        // Set even when the internal analysis stopped early, so a cluster without geometry still
        // carries its composite number.
        result.ClusterRoomNumbers = cluster.CompositeRoomNumber;
        
        return result;
    }

    /// <summary>
    /// Each non-null override replaces the matching derived value. The steps run in order because
    /// the heights need the bounding box and the terrain height needs FloorElevation; an early
    /// return leaves every later field at its default.
    /// </summary>
    private RoomData AnalyzeRoomInternal(
        Room room, 
        Solid? overrideSolid,
        List<double[]>? overridePolygon,
        BoundingBoxXYZ? overrideBoundingBox,
        double? overrideFloorElevation,
        IReadOnlyList<Element> allRoofs,
        IReadOnlyList<Element> allFloors,
        Level? groundLevel,
        View3D view3d,
        Dictionary<ElementId, HashSet<ElementId>> adjacencyMap)
    {
        // Created before the try block so that early returns and the catch both hand back the same
        // object.
        var data = new RoomData(room);

        try
        {
            SimpleLogger.Debug($"[RoomAnalyzer] AnalyzeRoom: Starting analysis for Room '{room.Name}' (ID: {room.Id}).");

            // 1. Get 3D solid
            var roomSolid = overrideSolid ?? GetRoomSolid(room);
            // Without a solid, nothing else is computed, including the bounding box.
            if (roomSolid == null)
            {
                SimpleLogger.Error($"[RoomAnalyzer] AnalyzeRoom: Could not find valid 3D geometry for Room '{room.Name}' ({room.Id}). Analysis aborted.");
                return data; // Return empty data since no geometry is found
            }
            data.RoomSolid = roomSolid;
            
            // 2. Get BoundingBox
            var bbox = overrideBoundingBox ?? room.get_BoundingBox(null) ?? GeometryUtils.GetModelBoundingBox(roomSolid);
            // Fallback order is the override, then the room's model box (null view), then the box
            // computed from the solid; null only if all three fail.
            if (bbox == null)
            {
                 SimpleLogger.Error($"[RoomAnalyzer] AnalyzeRoom: Could not find BoundingBox for Room '{room.Name}' ({room.Id}). Analysis aborted.");
                 return data;
            }
            data.BoundingBox = bbox;
            
            // 3. Basic measurements
            data.FloorElevation = overrideFloorElevation ?? bbox.Min.Z;
            // RoomHeight is the Z extent of the solid, while HeightRoofOverFloor is measured by
            // ray cast and can differ from it.
            data.RoomHeight = CalculateHeightFromGeometry(roomSolid);
            data.HeightRoofOverFloor = CalculateHeightRoofOverFloor(room, bbox, allRoofs, allFloors, view3d);
            // Example: floor at 10.0 ft with ground level at 0.0 ft gives 10.0; a floor below
            // ground level gives a negative value.
            data.HeightFloorOverTerrain = CalculateHeightFloorOverTerrain(data.FloorElevation, groundLevel);
            // 0.0 when no ground level is found, the same value as a real level at elevation zero.
            data.GroundLevelElevation = groundLevel?.Elevation ?? 0.0;
            
            // 4. Adjacent rooms
            if (adjacencyMap.ContainsKey(room.Id))
            {
                // Ids are resolved in the room's own document; any id that does not resolve to a
                // Room is skipped.
                var adjacentIds = adjacencyMap[room.Id];
                var adjacentNumbers = new List<string>();
                var doc = room.Document;
                foreach(var adjId in adjacentIds)
                {
                    if (doc.GetElement(adjId) is Room adjRoom)
                    {
                        adjacentNumbers.Add(adjRoom.Number);
                    }
                }
                data.AdjacentRoomNumbers = adjacentNumbers;
            }
            else
            {
                // A room missing from the map gets an empty list rather than null.
                data.AdjacentRoomNumbers = new List<string>();
            }
            
            // 5. Room Polygon (for ComfortBaseline BFS, etc.)
            data.RoomPolygon = overridePolygon ?? ExtractRoomPolygon(room);

            SimpleLogger.Debug($"[RoomAnalyzer] AnalyzeRoom: Completed analysis for Room '{room.Name}'.");
        }
        catch (Exception ex)
        {
            // Fields assigned before the failing step keep their values; those after it stay at
            // their defaults.
            SimpleLogger.Error($"[RoomAnalyzer] AnalyzeRoom: Unexpected error analyzing Room '{room.Name}' ({room.Id}): {ex.Message}");
            // Ignore the error and return partial data
        }

        return data;
    }
    
    /// <summary>
    /// Get height directly from room properties: Unbounded Height
    /// </summary>
    private double CalculateHeightFromProperties(Room room)
    {
        // Room property: Unbounded Height in feet (internal units)
        return room.UnboundedHeight;
    }
    
    /// <summary>
    /// Calculate height from geometry as a safety
    /// </summary>
    private double CalculateHeightFromGeometry(Solid roomSolid)
    {
        // Only a non-null solid with positive volume is measured; for example, a solid spanning Z
        // 10.0 to 19.0 gives 9.0.
        if (roomSolid != null && roomSolid.Volume > 0)
        {
            var bbox = roomSolid.GetBoundingBox();
            return bbox.Max.Z - bbox.Min.Z;  // Height = Z range
        }
        
        SimpleLogger.Debug("[RoomAnalyzer] CalculateHeightFromGeometry: Invalid or no Solid (Height=0.0)");
        return 0.0;
    }
    
    /// <summary>
    /// Calculates roof/floor height via raycast upward from the room.
    /// </summary>
    private double CalculateHeightRoofOverFloor(
        Room room, 
        BoundingBoxXYZ roomBbox,
        IReadOnlyList<Element> allRoofs,
        IReadOnlyList<Element> allFloors,
        View3D view3d)
    {
        // Every failure returns 0.0, the same value as finding nothing above the room.
        try
        {
            if (view3d == null)
            {
                SimpleLogger.Error("[RoomAnalyzer] CalculateHeightRoofOverFloor: No 3D view passed.");
                return 0.0;
            }
            
            // Handle null lists and empty lists

            bool roofsEmpty = allRoofs == null || allRoofs.Count == 0;
            bool floorsEmpty = allFloors == null || allFloors.Count == 0;
            
            // One non-empty list is enough to cast the ray; only when both are empty does it stop
            // here.
            if (roofsEmpty && floorsEmpty)
            {
                SimpleLogger.Warn(WarningCode.W1201_NoRoomsProvided, "CalculateHeightRoofOverFloor: No roofs or floors available");
                return 0.0;
            }

            // Combine roofs and floors from passed in lists.
            var roofAndFloorIds = new List<ElementId>();
            
            if (allRoofs != null)
                roofAndFloorIds.AddRange(allRoofs.Where(e => e != null).Select(e => e.Id));
                
            if (allFloors != null)
                roofAndFloorIds.AddRange(allFloors.Where(e => e != null).Select(e => e.Id));
            
            // Reached when the lists held only null entries.
            if (roofAndFloorIds.Count == 0)
            {
                return 0.0;
            }
            
            // Restricts ray hits to the given roof and floor elements, so anything else in the
            // view is ignored.
            var filter = new ElementIdSetFilter(roofAndFloorIds);
            
            // Use LocationPoint as raycast origin
            XYZ origin;
            var locPoint = room.Location as LocationPoint;
            if (locPoint != null)
            {
                // Starts at the room's placement point in plan, 0.33 ft above the bottom of the
                // box, to begin the ray above the room's floor.
                origin = new XYZ(locPoint.Point.X, locPoint.Point.Y, roomBbox.Min.Z + 0.33);
            }
            else
            {
                // Fallback if Room has no location point
                SimpleLogger.Warn(WarningCode.W1204_RoomNoLocationPoint, $"Room: {room.Id}");
                // Without a location point, the ray starts at the plan centre of the box, 0.1 ft
                // above its bottom.
                origin = new XYZ(
                    (roomBbox.Min.X + roomBbox.Max.X) / 2.0,
                    (roomBbox.Min.Y + roomBbox.Max.Y) / 2.0,
                    roomBbox.Min.Z + 0.1
                );
            }
                
            var direction = XYZ.BasisZ;
            
            // Hits are face references found in the given 3D view; linked models are excluded on
            // the next line.
            var intersector = new ReferenceIntersector(filter, 
                FindReferenceTarget.Face, 
                view3d);
            intersector.FindReferencesInRevitLinks = false;
            
            var references = intersector.Find(origin, direction);
            // Hits closer than 0.001 ft are dropped so a face touching the origin is not taken;
            // the nearest remaining hit wins.
            var closestRef = references
                .Where(h => h.Proximity > 0.001)
                .OrderBy(h => h.Proximity)
                .FirstOrDefault();
            
            if (closestRef != null)
            {
                // Measured from the bottom of the box, not from the ray origin; for example, Min.Z
                // 10.0 and a hit at Z 19.5 give 9.5. The hit can be the underside of the floor
                // above as well as a roof.
                double height = closestRef.GetReference().GlobalPoint.Z - roomBbox.Min.Z;
                SimpleLogger.Debug($"[RoomAnalyzer] CalculateHeightRoofOverFloor: Hit found at height {height:F2} ft.");
                return height;
            }
            
            // No ceiling found
            SimpleLogger.Info($"[RoomAnalyzer] CalculateHeightRoofOverFloor: No roof/floor found above room {room.Name} (based on the lists provided).");
            return 0.0;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[RoomAnalyzer] CalculateHeightRoofOverFloor: Error during raycast: {ex.Message}");
            return 0.0;
        }
    }
    
    /// <summary>
    /// Calculates the height difference between floor and terrain.
    /// </summary>
    private double CalculateHeightFloorOverTerrain(double floorElevation, Level? groundLevel)
    {
        // If the ground level was not found we cannot calculate.
        if (groundLevel == null)
        {
            // Returns 0.0, the same value as a floor exactly at ground level.
            SimpleLogger.Warn(WarningCode.W1001_GroundLevelNotFound, "CalculateHeightFloorOverTerrain: skipped");
            return 0.0;
        }
        
        return floorElevation - groundLevel.Elevation;
    }
    
    /// <summary>
    /// Extracts the 3D volume (Solid) from a room.
    /// </summary>
    private Solid GetRoomSolid(Room room)
    {
        // Returns null on any failure; the caller treats null as missing geometry and stops the
        // analysis.
        if (room == null)
        {
            SimpleLogger.Warn(WarningCode.W1202_RoomBoundaryError, "GetRoomSolid: room is null");
            return null;
        }
        
        try
        {
            // Room geometry: element.get_Geometry(options)
            var options = new Options
            {
                DetailLevel = ViewDetailLevel.Fine,
                ComputeReferences = true
            };
            
            // Fine detail with computed references is requested for the room's geometry.
            var geometry = room.get_Geometry(options);
            
            if (geometry == null)
            {
                SimpleLogger.Debug($"[RoomAnalyzer] GetRoomSolid (Room {room.Id}): No geometry found");
                return null;
            }
            
            // Only the first solid with positive volume is returned; any other solids in the
            // geometry are ignored.
            foreach (var geomObj in geometry)
            {
                if (geomObj is Solid solid && solid.Volume > 0)
                {
                    return solid;
                }
            }
            
            SimpleLogger.Debug($"[RoomAnalyzer] GetRoomSolid (Room {room.Id}): No valid solid with volume");
            return null;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[RoomAnalyzer] GetRoomSolid: Error retrieving geometry for Room {room.Id}: {ex.Message}");
            return null;
        }
    }
    
    /// <summary>
    /// Extract room boundary polygon as 2D points (X, Y in feet)
    /// Uses the first closed loop from room boundaries
    /// </summary>
    private List<double[]> ExtractRoomPolygon(Room room)
    {
        // Returns null on any failure, so RoomPolygon can be null when no override is given.
        if (room == null)
        {
            SimpleLogger.Warn(WarningCode.W1202_RoomBoundaryError, "ExtractRoomPolygon: room is null");
            return null;
        }

        try
        {
            var boundaryOptions = new SpatialElementBoundaryOptions();
            // Default boundary options are used; the result holds one list of segments per loop.
            var boundarySegments = room.GetBoundarySegments(boundaryOptions);
            if (boundarySegments == null || boundarySegments.Count == 0)
            {
                SimpleLogger.Warn(WarningCode.W1202_RoomBoundaryError, 
                    $"Room {room.Number} ({room.Id}): Extraction error - No boundary segments found");
                return null;
            }

            // Use first closed loop (main room boundary)
            var firstLoop = boundarySegments[0];
            // Only the first loop is used, so any inner loops of the room are left out of the
            // polygon.
            if (firstLoop == null || firstLoop.Count == 0)
            {
                SimpleLogger.Warn(WarningCode.W1202_RoomBoundaryError, 
                    $"Room {room.Number} ({room.Id}): Main boundary loop empty");
                return null;
            }

            var polygon = new List<double[]>();
            // Only each segment's start point is added, because each segment starts where the
            // previous one ended; the loop is closed implicitly without repeating the first point.
            // Four straight walls give four points, and a curved segment is reduced to its start
            // point.
            foreach (var segment in firstLoop)
            {
                var curve = segment.GetCurve();
                var start = curve.GetEndPoint(0);
                
                // Add start point of each segment (closed loop)
                polygon.Add(new double[] { start.X, start.Y });
            }

            return polygon;
        }
        catch (Exception ex)
        {
            SimpleLogger.Error($"[RoomAnalyzer] ExtractRoomPolygon: Error creating polygon for room {room.Number}: {ex.Message}");
            return null;
        }
    }
}
