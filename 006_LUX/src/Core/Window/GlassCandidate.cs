using Autodesk.Revit.DB;

namespace LUX.Core.Window
{
    /// <summary>
    /// Represents a glass candidate element in window engine calculations
    /// </summary>
    public class GlassCandidate
    {
        /// <summary>
        /// AreaCalculator skips candidates whose TransformedSolid is null.
        /// </summary>
        public Solid TransformedSolid { get; set; }
        public bool IsHeuristic { get; set; }
        public double Thickness { get; set; }
        public ElementId? SourceId { get; set; }
    }
}
