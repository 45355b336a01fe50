/*
 * Groups one or more rooms under a primary room and holds the merged geometry built for them,
 * which is assigned after construction through settable properties.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Models;

public class RoomCluster
{
    public Room PrimaryRoom { get; }
    public List<Room> AllRooms { get; }
    public Solid? MergedSolid { get; set; }
    public BoundingBoxXYZ? MergedBoundingBox { get; set; }
    public List<double[]>? MergedPolygon { get; set; }
    public double PrimaryFloorElevation { get; set; }
    public bool IsSingleRoom => AllRooms.Count == 1;
    public string CompositeRoomNumber { get; }

    public RoomCluster(List<Room> allRooms, Room primaryRoom)
    {
        PrimaryRoom = primaryRoom;
        // A null list falls back to a list holding only the primary room.
        AllRooms = allRooms ?? new List<Room> { primaryRoom };
        // Numbers are sorted before joining, so rooms "102" and "101" give "101+102" whatever
        // order they arrive in.
        CompositeRoomNumber = string.Join("+", AllRooms.Select(r => r.Number).OrderBy(n => n));
    }
}
