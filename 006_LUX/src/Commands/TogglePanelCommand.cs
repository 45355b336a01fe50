using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace LUX.Commands
{
    /// <summary>
    /// Shows or hides the Analysis Settings pane.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class TogglePanelCommand : TogglePaneCommand
    {
        protected override DockablePaneId PaneId => LUX.Application.AnalysisPaneId;
    }
}
