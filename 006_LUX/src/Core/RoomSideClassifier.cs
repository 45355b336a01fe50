using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using LUX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LUX.Core
{
    /// <summary>
    /// Classifies which side of a wall/curtain-panel segment is inside an MEP room
    /// using midpoint+normal+offset probing at ±offset.
    /// </summary>
    public static class RoomSideClassifier
    {
        /// <summary>
        /// Probes both sides of a wall segment to determine which is inside an MEP room.
        /// </summary>
        /// <param name="centerPoint">Midpoint of the wall segment.</param>
        /// <param name="axis">Wall into-room direction from metadata (normalized internally).</param>
        /// <param name="rooms">Revit rooms to probe against.</param>
        /// <param name="offsetFt">Offset along axis to apply for each probe.</param>
        public static RoomSideResult Classify(
            XYZ centerPoint,
            XYZ axis,
            IReadOnlyList<Room> rooms,
            double offsetFt)
        {
            if (rooms == null || rooms.Count == 0)
            {
                SimpleLogger.Warn(WarningCode.W2507_RoomSideAmbiguous, "[RoomSideClassifier] No rooms provided — returning BothOutside.");
                return RoomSideResult.BothOutside;
            }

            // Normalizing makes offsetFt a true distance. An axis of (0,2,0) with offset 0.5
            // probes at ±0.5 ft in Y, not ±1.
            XYZ axisNorm = axis.Normalize();
            XYZ pPlus = centerPoint + (axisNorm * offsetFt);
            XYZ pMinus = centerPoint - (axisNorm * offsetFt);

            // A probe counts as inside if any room contains it. A room whose check throws counts
            // as not containing it.
            bool plusInside = rooms.Any(r => IsInsideRoom(r, pPlus));
            bool minusInside = rooms.Any(r => IsInsideRoom(r, pMinus));

            RoomSideResult result;
            // OutwardPositive means the +axis side is outside the room and the -axis side is
            // inside.
            if (!plusInside && minusInside)
            {
                result = RoomSideResult.OutwardPositive;
            }
            else if (plusInside && !minusInside)
            {
                result = RoomSideResult.OutwardNegative;
            }
            else if (plusInside && minusInside)
            {
                result = RoomSideResult.BothInside;
            }
            else
            {
                result = RoomSideResult.BothOutside;
            }

            SimpleLogger.Info($"[RoomSideClassifier] +inside={plusInside}, -inside={minusInside} → {result}");
            return result;
        }

        private static bool IsInsideRoom(Room room, XYZ point)
        {
            try
            {
                return room.IsPointInRoom(point);
            }
            catch
            {
                // Any exception from the point test is treated as outside.
                return false;
            }
        }
    }
}
