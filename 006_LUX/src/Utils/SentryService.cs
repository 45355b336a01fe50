using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.Revit.UI;
using Sentry;
using Sentry.Protocol;

namespace LUX.Utils
{
    /// <summary>
    /// Wraps the Sentry .NET SDK for this Revit plugin.
    /// The plugin runs as a DLL loaded into Revit — global mode ensures unhandled
    /// exceptions from dispatcher hooks and event handlers are captured even when
    /// they occur outside any try/catch block or async context.
    /// </summary>
    internal static class SentryService
    {
        private static IDisposable? _sdk;

        /// <summary>
        /// Initialise Sentry. Call once, from OnStartup, BEFORE any other plugin code
        /// (so DI/startup failures are still reported).
        /// </summary>
        public static void Initialize(UIControlledApplication app)
        {
            // Repeated calls do nothing while the SDK is live. After Dispose clears _sdk, a new
            // call initialises again.
            if (_sdk != null) return;

            // An assembly without a version reports 0.0.0, so Release is always set.
            string version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";
            string revitVersion = app.ControlledApplication.VersionNumber;
            string revitLanguage = app.ControlledApplication.Language.ToString();

            _sdk = SentrySdk.Init(o =>
            {
                // ReadDsn never throws, so a missing or unreadable file cannot make Init fail.
                o.Dsn = ReadDsn();
                o.Release = $"lux-revit-addin@{version}";

                // ── Plugin-safe configuration ────────────────────────────
                o.Debug = false;              // keep Revit's stderr clean
                o.AutoSessionTracking = false; // must be false — the plugin is hosted, not an application

                // Global mode: captures unhandled exceptions anywhere in the process,
                // including WPF dispatcher hooks and event handlers that fire outside
                // any try/catch block or recognised async context.
                o.IsGlobalModeEnabled = true;

                // Strip any path fragments that might leak user info before sending.
                o.SetBeforeSend((sentryEvent, _) =>
                {
                    // Only the Value text of each exception is rewritten before sending.
                    if (sentryEvent.SentryExceptions != null)
                    {
                        foreach (var ex in sentryEvent.SentryExceptions)
                        {
                            if (ex.Value != null)
                                ex.Value = SanitizePaths(ex.Value);
                        }
                    }
                    return sentryEvent;
                });
            });

            // ── Scope tags ───────────────────────────────────────────────
            SentrySdk.ConfigureScope(scope =>
            {
                scope.SetTag("revit.version", revitVersion);
                scope.SetTag("revit.language", revitLanguage);
            });
        }

        /// <summary>Capture an exception.</summary>
        public static void Capture(Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }

        /// <summary>Add a debug breadcrumb for tracing flow.</summary>
        public static void Breadcrumb(string message, string category = "plugin")
        {
            SentrySdk.AddBreadcrumb(message, category);
        }

        /// <summary>Shut down Sentry. Call from OnShutdown.</summary>
        public static void Dispose()
        {
            _sdk?.Dispose();
            // Clearing the field lets a later Initialize run again.
            _sdk = null;
        }

        private static string ReadDsn()
        {
            try
            {
                // Read DSN from bundled sentry.dsn file in the plugin assembly directory.
                string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
                string dsnFile = Path.Combine(assemblyDir, "sentry.dsn");
                if (File.Exists(dsnFile))
                    return File.ReadAllText(dsnFile).Trim();
            }
            catch { /* swallow — init must not throw */ }
            return string.Empty;
        }

        /// <summary>
        /// Replace Windows absolute paths (e.g. C:\Users\Jane\Desktop\lux_output)
        /// with [PATH] so no personal directory names are sent to Sentry.
        /// </summary>
        private static string SanitizePaths(string input)
        {
            // Example: "Failed writing C:\Work\out.npy" becomes "Failed writing [PATH]". A match
            // stops at whitespace, quotes, angle brackets, pipe, asterisk or question mark.
            return Regex.Replace(input, @"[A-Za-z]:\\[^\s""'<>|*?\r\n]+", "[PATH]");
        }
    }
}
