using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using LUX.Utils;

namespace LUX.UI
{
    public partial class LogViewerView : UserControl, IDockablePaneProvider
    {
        /// <summary>
        /// Set by every constructor call, so with several instances this points at the one created
        /// last.
        /// </summary>
        public static LogViewerView? Instance { get; private set; }

        private ChromiumWebBrowser? _browser;

        public LogViewerView()
        {
            Instance = this;
            InitializeComponent();
            // Loaded can fire more than once for the same control; the guard in InitializeWebView
            // keeps the browser from being created twice.
            Loaded += async (s, e) => await InitializeWebView();
            // The static event holds a reference to this view for as long as the handler stays
            // attached.
            SimpleLogger.OnLogEntryAdded += OnNewLogEntry;
        }

        private async Task InitializeWebView()
        {
            if (_browser != null) return;

            _browser = CefSharpHelper.Initialize(webViewContainer, "LogView", browser =>
            {
                // Handle target="_blank" links by opening in the system browser
                browser.LifeSpanHandler = new OpenExternalLifeSpanHandler();
            });

            await Task.CompletedTask;
        }
        
        /// <summary>Called by Revit to configure the dockable pane (required by IDockablePaneProvider).</summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState     = new DockablePaneState { DockPosition = DockPosition.Right };
        }

        /// <summary>
        /// Clears the log display (removes all log entries from the UI).
        /// </summary>
        public async void ClearLogPanel()
        {
            // Before the browser is ready, the call returns and nothing is cleared.
            if (_browser?.IsBrowserInitialized != true) return;

            try
            {
                _ = _browser.EvaluateScriptAsync($"clearLog()");
            }
            catch (Exception)
            {
                // Ignore any errors when clearing
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Called by the logger singleton to update the WebView Log with new entries.
        /// </summary>
        private void OnNewLogEntry(LogEntry entry)
        {
            // Dispatch to the UI thread
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Entries raised before the browser is initialized are dropped, not queued.
                _ = AppendLogEntryAsync(entry);
            }));
        }

        private async Task AppendLogEntryAsync(LogEntry entry)
        {
            if (_browser?.IsBrowserInitialized != true)
                return;

            try
            {
                // Backslashes are escaped first so the backslashes added for quotes and line
                // breaks are not doubled again; "it's\n" becomes it\'s\n inside the script.
                var escapedMessage = entry.Message
                    .Replace("\\", "\\\\")
                    .Replace("'", "\\'")
                    .Replace("\r", "\\r")
                    .Replace("\n", "\\n");
                // The message goes inside a single-quoted JavaScript string, which is why single
                // quotes and raw line breaks must be escaped.
                var script = $"appendLog('{entry.Timestamp}','{entry.Level}','{escapedMessage}')";
                _ = _browser.EvaluateScriptAsync(script);
                await Task.CompletedTask;
            }
            catch (Exception)
            {
            }
        }
    }
}
