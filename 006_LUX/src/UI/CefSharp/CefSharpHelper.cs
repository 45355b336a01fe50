/*
 * Builds CefSharp browsers that load Resources/<subfolder>/index.html from the executing
 * assembly's folder, and binds .NET objects so page scripts can reach them.
 * OpenExternalLifeSpanHandler catches popup requests and gives their URL to the operating system
 * shell instead of opening a Chromium window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using CefSharp;
using CefSharp.Wpf.HwndHost;

namespace LUX.UI
{
    public static class CefSharpHelper
    {
        public static ChromiumWebBrowser Initialize(Panel container, string resourceSubFolder, Action<ChromiumWebBrowser>? configureBrowser = null)
        {
            var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var htmlPath = assemblyPath != null
                ? Path.Combine(assemblyPath, "Resources", resourceSubFolder, "index.html")
                : string.Empty;

            var browser = new ChromiumWebBrowser(
                File.Exists(htmlPath) ? $"file:///{htmlPath.Replace('\\', '/')}" : "about:blank");

            // The callback runs before the browser is added to the container, so handlers and
            // bridges set inside it are already attached at that point.
            configureBrowser?.Invoke(browser);

            container.Children.Add(browser);

            // When the file is missing, the error page shows the path that was searched.
            if (!File.Exists(htmlPath))
            {
                browser.LoadHtml($"<h1>Error: Could not find {htmlPath}</h1>");
            }

            return browser;
        }

        public static void RegisterJsBridge(ChromiumWebBrowser browser, string name, object bridgeObject)
        {
            // Legacy binding makes the registered object available to page scripts without an
            // explicit bind call in JavaScript.
            browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            browser.JavascriptObjectRepository.Register(name, bridgeObject, null);
        }
    }

    internal sealed class OpenExternalLifeSpanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition,
            bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
            IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser? newBrowser)
        {
            newBrowser = null;
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = targetUrl,
                    UseShellExecute = true
                });
            }
            catch { }
            // Returning true cancels the popup, so no Chromium window opens. If the shell fails to
            // start, the failure is ignored.
            return true;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser) { }
        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser) => false;
        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser) { }
    }
}
