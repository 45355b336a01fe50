/*
 * Decides whether a Revit door counts as an opening for the analysis. The checks run in order: a
 * non-null element with a bounding box, then minimum height and width, then either a whitelisted
 * room or an exterior host wall. Every rejection goes through Reject, which logs the reason and
 * wraps it in a result.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using LUX.Models;
using LUX.Utils;
using RevitRoom = Autodesk.Revit.DB.Architecture.Room;

namespace LUX.Core.Door
{
    /// <summary>
    /// Determines whether a <see cref="FamilyInstance"/> qualifies as a door
    /// opening for daylight analysis.
    /// </summary>
    public static class DoorFilter
    {
        /// <summary>
        /// Evaluates a door element against the opening qualification criteria:
        /// height ≥ 1600mm, width ≥ 600mm, and either connected to a whitelisted room
        /// or hosted by an exterior wall.
        /// </summary>
        public static OpeningFilterResult IsValidCandidate(FamilyInstance door)
        {
            if (door == null) return Reject(door, "Element is null.");

            BoundingBoxXYZ bbox = door.get_BoundingBox(null);
            if (bbox == null) return Reject(door, "Could not determine BoundingBox.");

            // The extents come from the model-space bounding box. Width takes the larger
            // horizontal extent, so a door facing either axis is measured across its opening. A
            // door set at an angle reads wider than it is.
            double height = bbox.Max.Z - bbox.Min.Z;
            double width = Math.Max(bbox.Max.X - bbox.Min.X, bbox.Max.Y - bbox.Min.Y);

            // Thresholds are in Revit internal feet: 1600 mm is about 5.25 ft and 600 mm about
            // 1.97 ft, which are the F2 values shown in the reject messages.
            double minHeight = UnitUtils.ConvertToInternalUnits(1600, UnitTypeId.Millimeters);
            double minWidth = UnitUtils.ConvertToInternalUnits(600, UnitTypeId.Millimeters);

            if (height < minHeight)
                return Reject(door, $"Height ({height:F2} ft) is below minimum ({minHeight:F2} ft).");
            if (width < minWidth)
                return Reject(door, $"Width ({width:F2} ft) is below minimum ({minWidth:F2} ft).");

            // A door connected to a whitelisted room passes without any host check. Only otherwise
            // must it be hosted by a wall whose type function is Exterior.
            bool connectedToWhitelistedRoom = IsConnectedToWhitelistedRoom(door);

            if (!connectedToWhitelistedRoom)
            {
                if (door.Host == null) return Reject(door, "Door has no host.");

                // Safely identify the host as a Wall
                if (door.Host is Wall wall)
                {
                    SimpleLogger.Debug($"[DoorFilter] Door {door.Id} hosted by Wall {wall.Id} (Type: {wall.WallType.Name}), Function: {wall.WallType.Function}.");
                    if (wall.WallType.Function != WallFunction.Exterior)
                    {
                        return Reject(door, "Host wall is not Exterior and room is not whitelisted.");
                    }
                }
                else
                {
                    return Reject(door, $"Host is not a Wall ({door.Host.Category?.Name ?? "unknown"}).");
                }
            }

            SimpleLogger.Info($"[DoorFilter] Door {door.Id} passed pre-flight checks.");
            return OpeningFilterResult.Passed();
        }

        private static bool IsConnectedToWhitelistedRoom(FamilyInstance door)
        {
            if (CheckRoomName(door.FromRoom)) return true;
            if (CheckRoomName(door.ToRoom)) return true;
            return false;
        }

        private static bool CheckRoomName(RevitRoom room)
        {
            if (room == null) return false;
            string name = room.Name.ToLowerInvariant();
            // The room name is lowercased and searched for each whitelist term as a substring,
            // while the terms themselves are not lowercased. Terms containing uppercase letters
            // therefore never match.
            return Constants.DoorTargetRoomWhitelist.Any(term => name.Contains(term));
        }

        private static OpeningFilterResult Reject(FamilyInstance door, string reason)
        {
            SimpleLogger.Info($"[DoorFilter] Door {door?.Id.ToString() ?? "null"} rejected: {reason}");
            return OpeningFilterResult.Rejected(reason);
        }
    }
}
