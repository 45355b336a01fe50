/*
 * Shows the geometry viewer page as a Revit dockable pane. Its browser is created once, on first
 * load, with the context menu handler cleared. UpdateMultiRoomScene sends a JSON scene into the
 * page by calling the page's updateMultiRoomScene function.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using CefSharp;
using CefSharp.Wpf.HwndHost;

namespace LUX.UI
{
    public partial class GeometryView : UserControl, IDockablePaneProvider
    {
        public static GeometryView? Instance { get; private set; }

        private ChromiumWebBrowser? _browser;

        public GeometryView()
        {
            Instance = this;
            InitializeComponent();
            Loaded += async (s, e) => await InitializeWebView();
        }

        private async Task InitializeWebView()
        {
            if (_browser != null) return;

            _browser = CefSharpHelper.Initialize(webViewContainer, "GeometryView", browser =>
            {
                browser.MenuHandler = null;
            });

            await Task.CompletedTask;
        }

        /// <summary>Called by Revit to configure the dockable pane (required by IDockablePaneProvider).</summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState     = new DockablePaneState { DockPosition = DockPosition.Right };
        }

        public async void UpdateMultiRoomScene(string jsonPayload)
        {
            if (_browser?.IsBrowserInitialized == true)
            {
                // The payload is inserted as raw script text, so it must be a valid JSON literal.
                // Calls made before the browser has initialized are dropped, not queued, and the
                // script's result is not awaited.
                _ = _browser.EvaluateScriptAsync($"updateMultiRoomScene({jsonPayload})");
            }

            await Task.CompletedTask;
        }
    }
}
