/*
 * Shows the analysis settings page as a Revit dockable pane and keeps CurrentSettings in step with
 * what the user changes there. On first load a Chromium browser is created, with an
 * AnalysisViewBridge registered under the name "bridge". JavaScript calls HandleJsMessage with a
 * JSON string, and the static OnMessageReceived event passes it on to HandleBridgeMessage. That
 * handler reads "action" and "data" from the JSON, and UpdateModel writes the matching setting,
 * turning percentages into factors from 0 to 1.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using LUX.Utils;
using CefSharp.Wpf.HwndHost;
using LUX.Models;
using CefSharp;
using System.Text.Json;

namespace LUX.UI
{
    public partial class AnalysisSettingsView : UserControl, IDockablePaneProvider
    {
        /// <summary>
        /// Set in the constructor, so it points to the most recently built view. Other code can
        /// read CurrentSettings through it.
        /// </summary>
        public static AnalysisSettingsView? Instance { get; private set; }
        public AnalysisSettings CurrentSettings { get; private set; } = new AnalysisSettings();

        private ChromiumWebBrowser? _browser;

        public AnalysisSettingsView()
        {
            Instance = this;
            InitializeComponent();
            // Loaded can fire more than once. The _browser check in InitializeWebView stops a
            // second browser from being created.
            Loaded += async (s, e) => await InitializeWebView();
        }

        private async Task InitializeWebView()
        {
            if (_browser != null) return;

            // The bridge is registered inside the configure callback, which Initialize runs before
            // it adds the browser to the container.
            _browser = CefSharpHelper.Initialize(webViewContainer, "AnalysisView", browser =>
            {
                CefSharpHelper.RegisterJsBridge(browser, "bridge", new AnalysisViewBridge());
            });

            // The event is static, so every view that gets past the null check receives every
            // bridge message.
            AnalysisViewBridge.OnMessageReceived += HandleBridgeMessage;
            await Task.CompletedTask;
        }

        /// <summary>Called by Revit to configure the dockable pane (required by IDockablePaneProvider).</summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState { DockPosition = DockPosition.Right };
        }

        private void HandleBridgeMessage(string action, object? payload)
        {
            // The action argument is not used, because the name comes from the JSON itself. A
            // payload that is not a string is ignored. Bad JSON, or JSON without "action" or
            // "data", is dropped by the empty catch. For example,
            // {"action":"GlassChanged","data":67} reaches UpdateModel as ("GlassChanged", 67).
            if (payload is string jsonPayload)
            {
                try
                {
                    using var doc = JsonDocument.Parse(jsonPayload);
                    var root = doc.RootElement;
                    if (root.TryGetProperty("action", out var actionElement))
                    {
                        var actionName = actionElement.GetString();
                        if (!string.IsNullOrEmpty(actionName) && root.TryGetProperty("data", out var dataElement))
                        {
                            UpdateModel(actionName, dataElement);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        private void UpdateModel(string action, JsonElement data)
        {
            // An action name that matches no case leaves the settings unchanged.
            switch (action)
            {
                case "StandardChanged":
                    // GetString throws when data is not a string or null. The catch in
                    // HandleBridgeMessage swallows that exception, and the standard stays as it
                    // was.
                    if (data.GetString() is string std) CurrentSettings.DaylightStandard = std;
                    break;
                case "GlassChanged":
                    // Takes a JSON number or a numeric string, parsed in the invariant culture. A
                    // null string counts as "0". Either 67 or "67" gives GlassTransmittance 0.67.
                    var glassPercent = data.ValueKind == JsonValueKind.Number ? data.GetDouble() : double.Parse(data.GetString() ?? "0", System.Globalization.CultureInfo.InvariantCulture);
                    CurrentSettings.GlassTransmittance = AnalysisSettings.FromPercent(glassPercent);
                    break;
                case "ReflectanceChanged":
                    if (data.TryGetProperty("id", out var idElement) && data.TryGetProperty("value", out var valueElement))
                    {
                        string? id = idElement.GetString();
                        string? valueStr = valueElement.GetString();
                        if (id != null && valueStr != null)
                        {
                            // The value must be a JSON string, so "70" gives 0.70. An id not
                            // listed below is ignored.
                            double valueDouble = AnalysisSettings.FromPercent(double.Parse(valueStr, System.Globalization.CultureInfo.InvariantCulture));

                            switch (id)
                            {
                                case "val-floor": CurrentSettings.FloorReflectance = valueDouble; break;
                                case "val-walls": CurrentSettings.WallReflectance = valueDouble; break;
                                case "val-ceiling": CurrentSettings.CeilingReflectance = valueDouble; break;
                                case "val-frames": CurrentSettings.FrameReflectance = valueDouble; break;
                                case "val-facade": CurrentSettings.FacadeReflectance = valueDouble; break;
                                case "val-balcony": CurrentSettings.BalconyReflectance = valueDouble; break;
                                case "val-context": CurrentSettings.ContextReflectance = valueDouble; break;
                                case "val-terrain": CurrentSettings.TerrainReflectance = valueDouble; break;
                            }
                        }
                    }
                    break;
                case "EnableAVFChanged":
                    // GetBoolean throws unless data is true or false. The caller's catch swallows
                    // the exception, and the flag keeps its old value.
                    CurrentSettings.EnableAVF = data.GetBoolean();
                    break;
                case "SaveToParameterChanged":
                    CurrentSettings.SaveToParameter = data.GetBoolean();
                    break;
                case "ExtendedClusterDetectionChanged":
                    CurrentSettings.ExtendedClusterDetection = data.GetBoolean();
                    break;
                case "IncludeGenericModelsChanged":
                    CurrentSettings.IncludeGenericModels = data.GetBoolean();
                    break;
            }
        }
    }

    /// <summary>
    /// Bridge object for JavaScript <-> C# communication on Analysis settings page.
    /// Must have public members for CefSharp to recognise callable methods/events in JS.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AnalysisViewBridge
    {
        /// <summary>
        /// The event is static, so the bridge created in the registration callback needs no
        /// reference to the view.
        /// </summary>
        public static event Action<string, object?>? OnMessageReceived;

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed here, so the JavaScript caller never sees
        /// them.
        /// </summary>
        public void HandleJsMessage(string jsonPayload)
        {
            try
            {
                OnMessageReceived?.Invoke("JsMessage", jsonPayload);
            }
            catch { }
        }
    }
}
