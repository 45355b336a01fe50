using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;

namespace LUX.Utils
{
    /// <summary>
    /// Selection filter that only allows Room elements to be selected.
    /// </summary>
    public class RoomSelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Determines if an element can be selected.
        /// </summary>
        public bool AllowElement(Element elem)
        {
            // Only elements that are Room instances pass the filter.
            return elem is Room;
        }

        /// <summary>
        /// Determines if a reference can be selected (not used for room selection).
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Returning false rejects every sub-element reference such as a face or edge, so only
            // whole elements can be picked.
            return false;
        }
    }
}
