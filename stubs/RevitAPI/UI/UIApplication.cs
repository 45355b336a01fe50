// Stand-in for the Revit API (Autodesk.Revit.UI applications and external commands), not Autodesk's code:
// plain objects that hold what the host program sets on them.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Plain holders for Revit's UI application, document and add-in objects that keep what the
    /// host program sets; tab names go in a list, and panes pass to DockablePane.
    /// </summary>
    public class UIApplication
    {
        /// <summary>
        /// The application argument is ignored here, while Revit's UIApplication wraps it.
        /// </summary>
        public UIApplication(Application application)
        {
        }

        public UIDocument ActiveUIDocument { get; set; }
        public IntPtr MainWindowHandle { get; set; }

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Registered(id);
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection();
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public class UIControlledApplication
    {
        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }
        public System.Collections.Generic.List<string> RibbonTabs { get; } = new System.Collections.Generic.List<string>();

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            DockablePane.Register(id, provider);

        public void CreateRibbonTab(string tabName)
        {
            if (RibbonTabs.Contains(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException($"A tab named {tabName} already exists.");
            }

            RibbonTabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!RibbonTabs.Contains(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException($"There is no tab named {tabName}.");
            }

            return new RibbonPanel();
        }
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; }
    }

    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }
}
