using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LUX.Commands
{
    /// <summary>
    /// Shows the dockable pane registered under <see cref="PaneId"/> when it is hidden, hides it otherwise.
    /// </summary>
    public abstract class TogglePaneCommand : IExternalCommand
    {
        protected abstract DockablePaneId PaneId { get; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var pane = commandData.Application.GetDockablePane(PaneId);
            if (pane.IsShown())
            {
                pane.Hide();
            }
            else
            {
                pane.Show();
            }

            return Result.Succeeded;
        }
    }
}
