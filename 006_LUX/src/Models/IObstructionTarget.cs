using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace LUX.Models
{
    /// <summary>
    /// Common contract for windows and doors that act as openings
    /// for obstruction analysis.
    /// </summary>
    public interface IObstructionTarget
    {
        // ── Element identity ─────────────────────────────────────────────────
        ElementId ElementId { get; }

        /// <summary>
        /// Lower-case prefix used to build the payload key.
        /// </summary>
        string ApiKeyPrefix { get; }

        // ── Geometry for obstruction ray ──────────────────────────────────────
        XYZ SillExtendedCorner1 { get; }
        /// <summary>
        /// HasValidObstructionGeometry is true only when both corners are non-null.
        /// </summary>
        XYZ SillExtendedCorner2 { get; }
        double GlobalSillZ { get; }
        /// <summary>
        /// DoorData maps this to DoorHeight.
        /// </summary>
        double OpeningHeight { get; }

        // ── Obstruction angle results ─────────────────────────────────────────
        List<double> HorizonAngles { get; set; }
        /// <summary>
        /// Settable so the obstruction pipeline can write results back onto either a window or a
        /// door.
        /// </summary>
        List<double> ZenithAngles { get; set; }
        double? DirectionAngle { get; set; }
        double[] ObstructionReferencePoint { get; set; }
        double[] ExternalObstructionReferencePoint { get; set; }

        /// <summary>
        /// Convenience flag — true when both bottom corners are available for ray casting.
        /// </summary>
        bool HasValidObstructionGeometry =>
            SillExtendedCorner1 != null && SillExtendedCorner2 != null;
    }
}
