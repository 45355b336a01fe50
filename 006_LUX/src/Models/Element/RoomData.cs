/*
 * Snapshot of one room's identity plus measurements and geometry that are filled in after
 * construction. Id, name and number are copied from the room once. Everything else is settable and
 * starts at its default until assigned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;

namespace LUX.Models;

public class RoomData
{
    public ElementId RoomId { get; }
    public string RoomName { get; }
    public string RoomNumber { get; }
    public Room OriginalRoom { get; }
    public BoundingBoxXYZ? BoundingBox { get; set; }
    public double RoomHeight { get; set; }
    public double HeightRoofOverFloor { get; set; }
    public double FloorElevation { get; set; }
    public double HeightFloorOverTerrain { get; set; }
    public double GroundLevelElevation { get; set; }
    public List<string>? AdjacentRoomNumbers { get; set; }
    public CurveLoop? FloorGeometry { get; set; }
    public Solid? RoomSolid { get; set; }
    public List<double[]>? RoomPolygon { get; set; }
    public string? ClusterRoomNumbers { get; set; }

    public RoomData(Room room)
    {
        // Throws at once, because every identity field below reads from the room.
        if (room is null)
            throw new ArgumentNullException(nameof(room), "Room cannot be null. Room is validated at entry point (DaylightAnalysisService.ValidateInputs).");

        RoomId = room.Id;
        RoomName = room.Name;
        RoomNumber = room.Number;
        OriginalRoom = room;
        // Both lists start empty rather than null. BoundingBox, FloorGeometry, RoomSolid and
        // ClusterRoomNumbers stay null, and the double measurements stay 0, until they are
        // assigned.
        AdjacentRoomNumbers = new List<string>();
        RoomPolygon = new List<double[]>();
    }
}
