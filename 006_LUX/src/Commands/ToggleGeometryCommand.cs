using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace LUX.Commands
{
    /// <summary>
    /// Shows or hides the 3D Viewer pane.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ToggleGeometryCommand : TogglePaneCommand
    {
        protected override DockablePaneId PaneId => LUX.Application.GeometryPaneId;
    }
}
