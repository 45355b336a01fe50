using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.UI;
using LUX.Models;
using LUX.Utils;
using Microsoft.Web.WebView2.Core;
using System.Windows.Controls;

namespace LUX.UI
{
    public static class WebViewHelper
    {
        /// <summary>
        /// Disables WebView2 GPU hardware acceleration.
        /// Falls back to software rendering.
        /// </summary>
        public static bool DisableGpuAcceleration { get; set; } = false;

        public static async Task InitializeAsync(Microsoft.Web.WebView2.Wpf.WebView2 webView, 
                                          string userDataFolderName, 
                                          string resourceSubFolder, 
                                          System.Drawing.Color backgroundColor,
                                          Action<CoreWebView2>? configureCoreWebView = null)
        {
            // Tag serves as an in-progress marker, so a second call made while the first is
            // awaiting returns at once. Any other value stored in Tag is overwritten.
            if (webView.CoreWebView2 != null) return;
            if (webView.Tag as string == "initializing") return;
            webView.Tag = "initializing";

            try
            {
                // 1. Environment Options / User Data Folder
                var userData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    userDataFolderName);

                // 1a. Browser arguments
                // msSmartScreenProtection makes validity checks on emebeded scripts, often 
                // blocked through local paths and causes long startup delays
                var browserArgs = "--disable-features=msSmartScreen";

                if (DisableGpuAcceleration)
                    browserArgs += " --disable-gpu"; // might cause some functionality to be reduced (such as WebGL)

                var envOptions = new CoreWebView2EnvironmentOptions(browserArgs);

                CoreWebView2Environment env;
                try
                {
                    // Controls using the same userDataFolderName share one browser profile.
                    // WebView2 requires environments on a shared folder to use identical options.
                    env = await CoreWebView2Environment.CreateAsync(null, userData, envOptions);
                }
                catch (Exception ex)
                {
                    TaskDialog.Show("LUX – WebView2 Environment Error",
                        $"Could not create the WebView2 environment for '{resourceSubFolder}'.\n\n" +
                        $"This may be caused by a WebView2 runtime version conflict with Revit 2025.\n\n" +
                        $"Details: {ex.Message}");
                    // No navigation happens here. The finally block still clears the marker, so a
                    // later call can retry.
                    return;
                }

                // 2. Control Initialization
                await webView.EnsureCoreWebView2Async(env);
                // Set transparent background to avoid article flashing, and match with web content (including dark/light mode)
                webView.DefaultBackgroundColor = backgroundColor;

                if (webView.CoreWebView2 != null)
                {
                    // Renderer failures only clear the marker. Every other failure kind shows a
                    // dialog naming the panel.
                    webView.CoreWebView2.ProcessFailed += (s, e) =>
                    {
                        // 1. If the background sub-process crashes, it is possible to resume
                        if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive ||
                            e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited)
                        {
                            webView.Tag = null;
                            // The browser can restore itself or be restarted with a click without data loss.
                            return;
                        }

                        // 2. For critical errors that cause the control to freeze or lose its content, we display a clear popup and guide the user.
                        TaskDialog.Show("LUX UI Critical Error",
                            $"The browser process for '{resourceSubFolder}' crashed unexpectedly.\n" +
                            $"Type: {e.ProcessFailedKind}\n" +
                            $"Reason: {e.Reason}\n\n" +
                            $"Please reopen the panel or restart Revit.");
                    };
                
                    // These defaults are set before the callback runs, so configureCoreWebView can
                    // override them.
                    webView.CoreWebView2.Settings.AreDevToolsEnabled = true;
                    webView.CoreWebView2.Settings.IsZoomControlEnabled = false;

                    configureCoreWebView?.Invoke(webView.CoreWebView2);
                }

                // 3. Navigation
                string? assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (assemblyPath == null)
                {
                    webView.NavigateToString($"<h1>Error: Could not determine assembly path.</h1>");
                    return;
                }

                string htmlPath = Path.Combine(assemblyPath, "Resources", resourceSubFolder, "index.html");

                if (File.Exists(htmlPath))
                {
                    webView.Source = new Uri(htmlPath);
                }
                else
                {
                    webView.NavigateToString($"<h1>Error: Could not find {htmlPath}</h1>");
                }
            }
            catch (Exception ex)
            {
                // Any failure not handled above ends here with message and stack. The marker is
                // still cleared in finally.
                TaskDialog.Show("WebView2 Initialization Error",
                    $"Failed to initialize '{resourceSubFolder}'.\n\n" +
                    $"Message: {ex.Message}\n" +
                    $"Stack: {ex.StackTrace}");
                return;
            }
            finally
            {
                // Resets only this method's own marker and leaves any other Tag value alone.
                if (webView.Tag as string == "initializing")
                {
                    webView.Tag = null;
                }
            }
        }
    }
}
