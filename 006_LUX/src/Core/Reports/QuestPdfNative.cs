/*
 * Installs, once, a DllImport resolver for the QuestPDF and SkiaSharp assemblies that loads their
 * native libraries from runtimes/<rid>/native beside this assembly. It must run before either
 * library makes its first native call, because the resolver only affects loads after it is
 * registered.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using LUX.Utils;

namespace LUX.Core.Reports
{
    /// <summary>
    /// Lets the .NET dynamic loader find bundled native DLLs that live under
    /// <c>runtimes/win-x64/native/</c> rather than next to the managed assembly.
    /// </summary>
    internal static class QuestPdfNative
    {
        private static readonly object _lock = new object();
        private static bool _registered;

        public static void EnsureResolver()
        {
            lock (_lock)
            {
                if (_registered) return;
                // The flag is set before registering, so a failed registration is not retried on
                // later calls.
                _registered = true;

                string? bundleDir = Path.GetDirectoryName(typeof(QuestPdfNative).Assembly.Location);
                if (bundleDir == null)
                    bundleDir = AppContext.BaseDirectory;

                // Match the per-arch native folder the .nuspec ships.
                string rid = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture
                             == Architecture.Arm64 ? "win-arm64" : "win-x64";
                // For example, on x64 this is <bundle>/runtimes/win-x64/native; any architecture
                // other than Arm64 uses win-x64.
                string nativeDir = Path.Combine(bundleDir, "runtimes", rid, "native");

                RegisterFor(typeof(QuestPDF.Settings).Assembly, nativeDir);
                RegisterFor(typeof(SkiaSharp.SKBitmap).Assembly,  nativeDir);
            }
        }

        private static void RegisterFor(Assembly assembly, string nativeDir)
        {
            try
            {
                NativeLibrary.SetDllImportResolver(assembly, (libraryName, _, _) =>
                {
                    // Adds .dll when the requested name lacks it, so a request for "foo" looks for
                    // foo.dll in nativeDir.
                    string fileName = libraryName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                        ? libraryName
                        : libraryName + ".dll";

                    string full = Path.Combine(nativeDir, fileName);
                    if (File.Exists(full) && NativeLibrary.TryLoad(full, out IntPtr handle))
                        return handle;

                    // Returning zero lets the runtime fall back to its default search.
                    return IntPtr.Zero;
                });
            }
            catch (InvalidOperationException)
            {
                // Resolver already registered by another component — fine.
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn($"[Report] Could not register native resolver for {assembly.GetName().Name}: {ex.Message}");
            }
        }
    }
}
