// Stand-in for the Revit API (Autodesk.Revit.UI.Selection), not Autodesk's code:
// a selection that holds no ids. There is no user here to pick: PickObjects ends
// the way Revit reports a pick the user cancelled.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public enum ObjectType
    {
        Element = 1,
    }

    public class Selection
    {
        public ICollection<ElementId> GetElementIds() => new List<ElementId>();

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
    }
}
