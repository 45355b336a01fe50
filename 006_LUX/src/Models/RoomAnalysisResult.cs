/*
 * Holds the outcome for one room: analysis data, a failure message or a skip reason. Both
 * factories copy the number and name from the Revit room, use "N/A" when the room is null, and set
 * Success to false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace LUX.Models;

public class RoomAnalysisResult
{
    public string RoomNumber { get; set; } = "N/A";
    public string RoomName { get; set; } = "N/A";
    public RoomData? RoomData { get; set; }
    public DaylightResult? DaylightResult { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public bool Skipped { get; set; }
    public string? SkipReason { get; set; }

    /// <summary>Scene geometry captured during preprocessing; populated for skipped rooms so the
    /// Geometry View can display their daylight windows alongside successfully analysed rooms.</summary>
    public GeometryPayload? ViewerPayload { get; set; }

    public static RoomAnalysisResult Failure(Room? room, string errorMessage)
    {
        return new RoomAnalysisResult
        {
            RoomNumber = room?.Number ?? "N/A",
            RoomName = room?.Name ?? "N/A",
            Success = false,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// A skipped result also has Success set to false, so callers must check Skipped to tell a skip
    /// from a failure. Of the two factories, only this one attaches a ViewerPayload.
    /// </summary>
    public static RoomAnalysisResult SkippedResult(Room? room, string skipReason, GeometryPayload? viewerPayload = null)
    {
        return new RoomAnalysisResult
        {
            RoomNumber = room?.Number ?? "N/A",
            RoomName = room?.Name ?? "N/A",
            Success = false,
            Skipped = true,
            SkipReason = skipReason,
            ViewerPayload = viewerPayload
        };
    }
}
