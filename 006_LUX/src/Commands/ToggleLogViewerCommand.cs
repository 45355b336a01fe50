using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace LUX.Commands
{
    /// <summary>
    /// Shows or hides the Analysis Log pane.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ToggleLogViewerCommand : TogglePaneCommand
    {
        protected override DockablePaneId PaneId => LUX.Application.LogViewerPaneId;
    }
}
