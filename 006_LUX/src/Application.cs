using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.UI;
using LUX.Commands;
using LUX.Core.Auth;
using LUX.Core;
using LUX.UI;
using LUX.Utils;

namespace LUX
{
    /// <summary>
    /// Main application class for the LUX Revit Plugin.
    /// Implements IExternalApplication interface to handle startup and shutdown.
    /// </summary>
    public class Application : Nice3point.Revit.Toolkit.External.ExternalApplication
    {
        private UIControlledApplication? _app;

        // Ribbon button whose large icon gets a red "!" overlay while a
        // newer plugin version is available (see ApplyUpdateBadge).
        private PushButton? _aboutButton;

        /// <summary>
        /// Called when the application starts up.
        /// </summary>
        public override void OnStartup()
        {
            // 0. Initialize Sentry - MUST be the first thing we do.
            SentryService.Initialize(Application);

            // 1. Store reference to app
            _app = Application;

            // 1.5 Inject fallback brushes for missing Revit theme resources.
            InjectMissingRevitThemeResources();

            // 2. Register dockable panes.
            RegisterDockablePane();

            // 3. Create Ribbon UI
            CreateRibbon();

            // 4. Initialize authentication. StateChanged refreshes the ribbon
            //    whenever the authentication state changes.
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            LUX.Core.Auth.AuthService.Instance.StateChanged += (_, _) => dispatcher.BeginInvoke((Action)LUX.UI.RibbonRefresh.Invalidate);
            LUX.Core.Auth.AuthService.Instance.InitializeAsync();

            // 5. Check for plugin updates in the background. If a newer
            //    version is available, badge the Info button with a red "!".
            LUX.Core.UpdateCheckService.Instance.StatusChanged += (_, result) => dispatcher.BeginInvoke(() => ApplyUpdateBadge(result));
            LUX.Core.UpdateCheckService.Instance.CheckAsync();
        }

        /// <summary>
        /// Injects lightweight fallback brushes into Application.Resources for any
        /// Revit theme resource key that is missing, so that controls referencing
        /// those keys can still be created.
        /// </summary>
        private static void InjectMissingRevitThemeResources()
        {
            var resourcesCollection = System.Windows.Application.Current?.Resources;

            void InjectIfMissing(string key, Brush fallback)
            {
                if (!resourcesCollection.Contains(key))
                {
                    resourcesCollection[key] = fallback;
                }
            }

            if (resourcesCollection is null)
            {
                return;
            }

            // Browser tab chrome
            InjectIfMissing("BrowserActiveTabNormalBackgroundBrush", Brushes.White);
            InjectIfMissing("BrowserActiveTabHoverBackgroundBrush", Brushes.WhiteSmoke);
            InjectIfMissing("BrowserActiveTabPressedBackgroundBrush", Brushes.Gainsboro);
            InjectIfMissing("BrowserActiveTabFocusedBackgroundBrush", Brushes.White);
            InjectIfMissing("BrowserUnactiveTabNormalBackgroundBrush", Brushes.LightGray);
            InjectIfMissing("BrowserUnactiveTabHoverBackgroundBrush", Brushes.Silver);
            InjectIfMissing("BrowserUnactiveTabPressedBackgroundBrush", Brushes.DarkGray);
            InjectIfMissing("BrowserActiveTabNormalForegroundBrush", Brushes.Black);
            InjectIfMissing("BrowserUnactiveTabNormalForegroundBrush", Brushes.DimGray);
            InjectIfMissing("BrowserActiveTabNormalBorderBrush", Brushes.Gray);
            InjectIfMissing("BrowserUnactiveTabNormalBorderBrush", Brushes.Gray);

            // Client area
            InjectIfMissing("ClientAreaForegroundBrush", Brushes.Black);
            InjectIfMissing("ClientAreaBackgroundBrush", Brushes.White);

            // Canvas tab chrome
            InjectIfMissing("CanvasActiveTabNormalBackgroundBrush", Brushes.White);
            InjectIfMissing("CanvasActiveTabHoverBackgroundBrush", Brushes.WhiteSmoke);
            InjectIfMissing("CanvasActiveTabPressedBackgroundBrush", Brushes.Gainsboro);
            InjectIfMissing("CanvasActiveTabFocusedBackgroundBrush", Brushes.White);
            InjectIfMissing("CanvasUnactiveTabNormalBackgroundBrush", Brushes.LightGray);
            InjectIfMissing("CanvasUnactiveTabHoverBackgroundBrush", Brushes.Silver);
            InjectIfMissing("CanvasUnactiveTabPressedBackgroundBrush", Brushes.DarkGray);
            InjectIfMissing("CanvasActiveTabNormalForegroundBrush", Brushes.Black);
            InjectIfMissing("CanvasUnactiveTabNormalForegroundBrush", Brushes.DimGray);
            InjectIfMissing("CanvasActiveTabNormalBorderBrush", Brushes.Gray);
            InjectIfMissing("CanvasUnactiveTabNormalBorderBrush", Brushes.Gray);

            // Dock window buttons
            InjectIfMissing("DockWindowButtonNormalForegroundBrush", Brushes.DimGray);
            InjectIfMissing("DockWindowButtonHoverForegroundBrush", Brushes.Black);
            InjectIfMissing("DockWindowButtonPressedForegroundBrush", Brushes.White);
            InjectIfMissing("DockWindowButtonNormalBackgroundBrush", Brushes.Transparent);
            InjectIfMissing("DockWindowButtonHoverBackgroundBrush", Brushes.LightGray);
            InjectIfMissing("DockWindowButtonPressedBackgroundBrush", Brushes.Gray);
        }

        /// <summary>
        /// Called when the application shuts down.
        /// </summary>
        public override void OnShutdown()
        {
            SimpleLogger.Dispose();
            SentryService.Dispose();
        }

        /// <summary>
        /// Registers the required DockablePanes.
        /// </summary>
        private void RegisterDockablePane()
        {
            // Analysis Settings Pane
            try
            {
                var analysisView = new AnalysisSettingsView();
                Application.RegisterDockablePane(AnalysisPaneId, "Analysis Settings", analysisView);
            }
            catch (Exception ex)
            {
                // Already registered (on reload/ribbon creation), or the pane could not be created
                SimpleLogger.Warn($"[Application] 'Analysis Settings' pane not registered: {ex.Message}");
            }

            // 3D Geometry Viewer Pane
            try
            {
                var geometryView = new GeometryView();
                Application.RegisterDockablePane(GeometryPaneId, "LUX 3D Viewer", geometryView);
            }
            catch (Exception ex)
            {
                // Already registered (on reload/ribbon creation), or the pane could not be created
                SimpleLogger.Warn($"[Application] 'LUX 3D Viewer' pane not registered: {ex.Message}");
            }

            // Analysis Log Viewer Pane
            try
            {
                var logView = new LogViewerView();
                Application.RegisterDockablePane(LogViewerPaneId, "LUX Analysis Log", logView);
            }
            catch (Exception ex)
            {
                // Already registered (on reload/ribbon creation), or the pane could not be created
                SimpleLogger.Warn($"[Application] 'LUX Analysis Log' pane not registered: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the Ribbon UI components.
        /// </summary>
        private void CreateRibbon()
        {
            if (_app == null) return;

            string tabName = "LUX";
            _app.CreateRibbonTab(tabName);

            // Create Panel
            var panel = _app.CreateRibbonPanel(tabName, "Analyse");

            string assemblyPath = Assembly.GetExecutingAssembly().Location;

            // Availability class shared by the auth-gated buttons.
            string requiresAuthAvailabilityClass = typeof(RequiresAuthAvailability).FullName!;

            // Start Analysis button (primary call-to-action)
            var btnStart = new PushButtonData("StartAnalysisButton", "Start\nAnalysis", assemblyPath, typeof(StartAnalysisCommand).FullName);
            btnStart.ToolTip = "Starts the daylight analysis for the selected room(s).";
            btnStart.LargeImage = LoadIcon("StartAnalysis_128.png", 32);
            btnStart.Image = LoadIcon("StartAnalysis_128.png", 16);
            btnStart.AvailabilityClassName = requiresAuthAvailabilityClass;
            panel.AddItem(btnStart);

            // Toggle Panel button (shows/hides the Analysis Settings dock panel)
            var btnToggle = new PushButtonData("TogglePanelButton", "Analysis\nSettings", assemblyPath, typeof(TogglePanelCommand).FullName);
            btnToggle.ToolTip = "Show/Hide the Analysis Settings Panel.";
            btnToggle.LargeImage = LoadIcon("Settings_128.png", 32);
            btnToggle.Image = LoadIcon("Settings_128.png", 16);
            btnToggle.AvailabilityClassName = requiresAuthAvailabilityClass;
            panel.AddItem(btnToggle);

            // Open 3D Viewer button (toggles the 3D Geometry Viewer dock panel)
            var btnLookAt3D = new PushButtonData("ToggleGeometryButton", "3D\nViewer", assemblyPath, typeof(ToggleGeometryCommand).FullName);
            btnLookAt3D.ToolTip = "Show/Hide the 3D Geometry Viewer.";
            btnLookAt3D.LargeImage = LoadIcon("ThreeDViewer_128.png", 32);
            btnLookAt3D.Image = LoadIcon("ThreeDViewer_128.png", 16);
            btnLookAt3D.AvailabilityClassName = requiresAuthAvailabilityClass;
            panel.AddItem(btnLookAt3D);

            // Toggle Log Viewer button (shows/hides the Analysis Log dock panel)
            var btnLogViewer = new PushButtonData("ToggleLogViewerButton", "Analysis\nLog", assemblyPath, typeof(ToggleLogViewerCommand).FullName);
            btnLogViewer.ToolTip = "Show/Hide the Analysis Log Viewer.";
            btnLogViewer.LargeImage = LoadIcon("AnalysisLog_128.png", 32);
            btnLogViewer.Image = LoadIcon("AnalysisLog_128.png", 16);
            btnLogViewer.AvailabilityClassName = requiresAuthAvailabilityClass;
            panel.AddItem(btnLogViewer);

            // Export Report button (PDF summary of the most recent analysis)
            var btnReport = new PushButtonData("ExportReportButton", "Save\nReport", assemblyPath, typeof(ExportReportCommand).FullName);
            btnReport.ToolTip = "Export a PDF report of the most recent daylight analysis.";
            btnReport.LargeImage = LoadIcon("Report_128.png", 32);
            btnReport.Image = LoadIcon("Report_128.png", 16);
            btnReport.AvailabilityClassName = requiresAuthAvailabilityClass;
            panel.AddItem(btnReport);

            // Separator
            panel.AddSeparator();

            // About / plugin info button (not auth-gated)
            var infoFullTypeName = typeof(AboutCommand).FullName;
            if (infoFullTypeName != null)
            {
                var btnAbout = new PushButtonData(
                    "AboutButton",
                    "Info",
                    assemblyPath,
                    infoFullTypeName);
                btnAbout.ToolTip = "Plugin info, documentation, contact and update status.";
                btnAbout.LargeImage = LoadIcon("Help_128.png", 32);
                btnAbout.Image = LoadIcon("Help_128.png", 16);
                _aboutButton = panel.AddItem(btnAbout) as PushButton;
            }

            // Login button (not auth-gated)
            var btnLogin = new PushButtonData("LoginButton", "Sign in", assemblyPath, typeof(LoginCommand).FullName);
            btnLogin.ToolTip = "Sign in or sign out of your Auth0 account.";
            btnLogin.LargeImage = LoadIcon("Login_128.png", 32);
            btnLogin.Image = LoadIcon("Login_128.png", 16);
            panel.AddItem(btnLogin);
        }

        /// <summary>
        /// Loads an embedded image for use as a Ribbon button icon.
        /// Returns the icon pre-rendered at the requested size (32 = large, 16 = small)
        /// with high-quality bitmap scaling.
        /// </summary>
        private ImageSource? LoadIcon(string iconName, int size)
        {
            try
            {
                var uri = new Uri($"pack://application:,,,/LUX;component/Resources/Icons/{iconName}");
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = uri;
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap.EndInit();

                var drawingVisual = new DrawingVisual();
                using (var dc = drawingVisual.RenderOpen())
                {
                    RenderOptions.SetBitmapScalingMode(drawingVisual, BitmapScalingMode.HighQuality);
                    dc.DrawImage(bitmap, new Rect(0, 0, size, size));
                }
                var rendered = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
                rendered.Render(drawingVisual);
                rendered.Freeze();
                return rendered;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the Info ribbon button a red "!" badge and an update tooltip
        /// when a newer plugin version is available. Called from the background
        /// update check's StatusChanged event via the UI dispatcher.
        /// </summary>
        private void ApplyUpdateBadge(UpdateCheckResult result)
        {
            if (_aboutButton == null) return;

            if (result.IsUpdateAvailable)
            {
                var largeBadge = ComposeUpdateBadge("Help_128.png", 32);
                var smallBadge = ComposeUpdateBadge("Help_128.png", 16);
                if (largeBadge != null) _aboutButton.LargeImage = largeBadge;
                if (smallBadge != null) _aboutButton.Image = smallBadge;

                var latest = result.Manifest!.Latest ?? "newer";
                _aboutButton.ToolTip = $"Update available ({latest}). Click for details.";
            }
        }

        /// <summary>
        /// Loads an icon and returns a copy with a red "!" circle badge in the
        /// bottom-right corner - the ribbon-button convention for "update
        /// available". Returns null on any rendering failure so the caller
        /// falls back to the un-badged icon.
        /// </summary>
        private ImageSource? ComposeUpdateBadge(string iconName, int size)
        {
            try
            {
                var baseIcon = LoadIcon(iconName, size);
                if (baseIcon == null) return null;

                var drawingVisual = new DrawingVisual();
                using (var dc = drawingVisual.RenderOpen())
                {
                    RenderOptions.SetBitmapScalingMode(drawingVisual, BitmapScalingMode.HighQuality);
                    dc.DrawImage(baseIcon, new Rect(0, 0, size, size));

                    var badgeDiameter = size * 0.3;
                    var badgeCenter = new Point(size - badgeDiameter, size - badgeDiameter);
                    var halo = new Pen(Brushes.White, size * 0.06);
                    dc.DrawEllipse(Brushes.Red, halo, badgeCenter, badgeDiameter, badgeDiameter);

                    var glyph = new FormattedText(
                        "!",
                        System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                        size * 0.46,
                        Brushes.White,
                        1.0);
                    dc.DrawText(glyph, new Point(
                        badgeCenter.X - (glyph.Width / 2),
                        badgeCenter.Y - (glyph.Height / 2)));
                }
                var rendered = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
                rendered.Render(drawingVisual);
                rendered.Freeze();
                return rendered;
            }
            catch
            {
                return null;
            }
        }

        // --- PanelId GUIDs ---
        public static readonly DockablePaneId AnalysisPaneId =
            new(new Guid("879E4522-8610-449C-858C-5D9C44C12271"));
        public static readonly DockablePaneId GeometryPaneId =
            new(new Guid("981D5633-9721-558D-969D-6E8D55D23382"));
        public static readonly DockablePaneId LogViewerPaneId =
            new(new Guid("A72F9D41-3B8E-4C2A-9D5F-1E7A8C4D9B3F"));
    }
}
