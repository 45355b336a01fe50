using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace LUX.Models
{
    /// <summary>
    /// Immutable flyweight holding opening-type geometry shared across all instances of the same type.
    /// </summary>
    public class CachedOpeningTypeData
    {
        // ── OBB dimensions ───────────────────────────────────────────────────────

        /// <summary>
        /// Per-type 3D bounding box in the host's local coordinate space.
        /// </summary>
        public BoundingBoxXYZ LocalTightBox { get; init; }

        /// <summary>OBB width.</summary>
        public double TrueWidth { get; init; }

        /// <summary>OBB height.</summary>
        public double TrueHeight { get; init; }

        // ── Orientation ──────────────────────────────────────────────────────────

        /// <summary>Outward normal in host-local space.</summary>
        public XYZ LocalOutwardVector { get; init; }

        // ── Area computation results ──────────────────────────────────────────────

        public double NetGlassArea { get; init; }
        /// <summary>
        /// Computed once per type and shared by every instance of that type. A change to the list
        /// or solid contents would show in all of those instances, because init only fixes the
        /// references.
        /// </summary>
        public double CorrectedReferenceArea { get; init; }

        // ── Loops for visualization ──────────────────────────────────────────────
        public List<CurveLoop> VisualizationLoops { get; init; } = new List<CurveLoop>();

        // ── Solid for 3D visualization ───────────────────────────────────────────

        /// <summary>
        /// Original opening solid in host-local space.
        /// Null if not available.
        /// </summary>
        public Solid LocalVisualizationSolid { get; init; }

        // ── Diagnostics ──────────────────────────────────────────────────────────

        public string AreaCalculationLog { get; init; }
        /// <summary>
        /// Diagnostic flags are kept with the type data, so every instance of a type reports the
        /// same flags.
        /// </summary>
        public bool UsesHeuristics { get; init; }
        public bool HasReferenceCorrection { get; init; }
    }
}
