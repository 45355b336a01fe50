/*
 * Holds one door opening's geometry, computed areas, filter state and obstruction results, in the
 * same shape as the window data, so the obstruction pipeline can treat doors and windows alike
 * through IObstructionTarget. A door is created from its element id alone, and every other value
 * is assigned afterwards by callers. The interface members are implemented explicitly, so
 * ElementId, ApiKeyPrefix and OpeningHeight are reachable only through an IObstructionTarget
 * reference; they forward DoorId, the fixed "door" prefix and DoorHeight.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace LUX.Models
{
    /// <summary>
    /// Door opening data extracted from Revit geometry.
    /// Parallel to WindowData; implements IObstructionTarget so the obstruction
    /// pipeline works identically for doors and windows.
    /// </summary>
    public class DoorData : IObstructionTarget, IOpeningInstanceData
    {
        // ═══════════════════════════════════════════════════════════════════
        // IOBSTRUCTIONTARGET IMPLEMENTATION
        // ═══════════════════════════════════════════════════════════════════

        ElementId IObstructionTarget.ElementId => DoorId;
        string IObstructionTarget.ApiKeyPrefix => "door";
        /// <summary>
        /// OpeningHeight forwards DoorHeight, which stays 0 until it is assigned.
        /// </summary>
        double IObstructionTarget.OpeningHeight => DoorHeight;

        // ═══════════════════════════════════════════════════════════════════
        // RAW REVIT DATA
        // ═══════════════════════════════════════════════════════════════════

        public ElementId DoorId { get; set; }
        public double DoorHeight { get; set; }
        public double DoorWidth { get; set; }
        public double TrueWidth { get; set; }
        public double GlobalSillZ { get; set; }
        public XYZ CenterPoint { get; set; }
        public XYZ OutwardVector { get; set; }
        /// <summary>
        /// Both corners start null, so the interface's HasValidObstructionGeometry stays false
        /// until both are assigned.
        /// </summary>
        public XYZ SillExtendedCorner1 { get; set; }
        public XYZ SillExtendedCorner2 { get; set; }

        // ═══════════════════════════════════════════════════════════════════
        // CALCULATED FIELDS
        // ═══════════════════════════════════════════════════════════════════

        public double GlazingRatio { get; set; }

        /// <summary>
        /// Net transmissive area of the door opening.
        /// </summary>
        public double NetGlassArea { get; set; }

        /// <summary>
        /// Adjusted reference area of the door opening.
        /// </summary>
        public double CorrectedReferenceArea { get; set; }

        // ── Visualization loops ───────────────────────────────────────────────
        public List<CurveLoop> VisualizationLoops { get; set; } = new List<CurveLoop>();

        /// <summary>Accumulator for per-opening calculation log lines.</summary>
        public string AreaCalculationLog { get; set; } = string.Empty;

        public double TotalSillDepth { get; set; }
        public double SillHeight { get; set; }

        /// <summary>
        /// The constructor sets these to true and an empty string, whereas a passed
        /// OpeningFilterResult carries a null reason.
        /// </summary>
        public bool IsValidCandidate { get; set; }
        public string FilterRejectReason { get; set; }
        public AnalysisConfidenceLevel AnalysisConfidence { get; set; }

        /// <summary>
        /// The projected point lists start empty, while the angle lists and reference points below
        /// start null.
        /// </summary>
        public List<XYZ> OuterProjectedPoints { get; set; } = new List<XYZ>();
        public List<XYZ> InnerProjectedPoints { get; set; } = new List<XYZ>();

        // ═══════════════════════════════════════════════════════════════════
        // OBSTRUCTION ANGLE CALCULATIONS (same as WindowData)
        // ═══════════════════════════════════════════════════════════════════

        public List<double> HorizonAngles { get; set; }
        public List<double> ZenithAngles { get; set; }
        public double? DirectionAngle { get; set; }
        /// <summary>
        /// Reference points are plain coordinate arrays rather than XYZ, matching the double[]
        /// referencePoint fields of the JSON payloads.
        /// </summary>
        public double[] ObstructionReferencePoint { get; set; }
        public double[] ExternalObstructionReferencePoint { get; set; }

        // ═══════════════════════════════════════════════════════════════════
        // CONSTRUCTOR
        // ═══════════════════════════════════════════════════════════════════

        public DoorData(ElementId doorId)
        {
            // A new door starts as an accepted candidate with an empty reject reason and Pending
            // confidence, so it stays accepted unless a filter later marks it rejected.
            DoorId = doorId;
            IsValidCandidate = true;
            FilterRejectReason = string.Empty;
            AnalysisConfidence = AnalysisConfidenceLevel.Pending;
        }
    }
}
