/*
 * Shows the installed version and, only when an update check reports a newer release, an update
 * banner with an optional changelog and a download button. The constructor sets the native owner,
 * loads the logo and fills the version text. For an available update it stores the manifest
 * download URL before building the banner, because the banner reads that field to enable its
 * button. Every button goes through OpenUrl, which opens only absolute https addresses and reports
 * launch failures to the log, Sentry and a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using LUX.Utils;

namespace LUX.UI
{
    /// <summary>
    /// LUX About & Update window. Visibility of the update banner is driven by the
    /// update check result: users who are up to date never see an update prompt.
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Stays null unless an update is available, so clicking the update button otherwise does
        /// nothing, because OpenUrl ignores empty input.
        /// </summary>
        private readonly string? _downloadUrl;

        public AboutWindow(IntPtr ownerHandle, Core.UpdateCheckResult? result)
        {
            InitializeComponent();

            // WPF accepts a native owner handle only through WindowInteropHelper; setting it ties
            // this window to the caller's window.
            new WindowInteropHelper(this).Owner = ownerHandle;

            LoadLogo();

            var installed = result?.InstalledVersion ?? Core.UpdateCheckService.InstalledVersion;
            VersionText.Text = $"Installed version: {installed.ToString(3)}";

            if (result != null && result.IsUpdateAvailable)
            {
                _downloadUrl = result.Manifest.DownloadUrl;
                PopulateUpdateBanner(result);
            }
        }

        private void PopulateUpdateBanner(Core.UpdateCheckResult result)
        {
            // A missing version name reads as "newer" and a blank release date drops the suffix,
            // giving for example "A new version is available: newer.".
            string latest = result.Manifest.Latest ?? "newer";
            string released = string.IsNullOrWhiteSpace(result.Manifest.ReleasedUtc)
                ? string.Empty
                : $" (released {result.Manifest.ReleasedUtc})";

            // Versions below the minimum supported one get the unsupported wording instead.
            UpdateHeaderText.Text = result.IsBelowMinSupported
                ? $"Your version is no longer supported. Please update to {latest}{released}."
                : $"A new version is available: {latest}{released}.";

            var lines = result.Manifest.Changelog;
            // A null or empty changelog clears the list and collapses both the header and the
            // list, so no empty heading is shown.
            if (lines != null && lines.Count > 0)
            {
                ChangelogList.ItemsSource = lines;
                ChangelogHeader.Visibility = Visibility.Visible;
                ChangelogList.Visibility = Visibility.Visible;
            }
            else
            {
                ChangelogList.ItemsSource = null;
                ChangelogHeader.Visibility = Visibility.Collapsed;
                ChangelogList.Visibility = Visibility.Collapsed;
            }

            // A blank manifest URL still shows the banner, but with the download button disabled.
            GetUpdateButton.IsEnabled = !string.IsNullOrWhiteSpace(_downloadUrl);

            UpdatePanel.Visibility = Visibility.Visible;
        }

        private void LoadLogo()
        {
            try
            {
                string? assemblyDir = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location);
                // A missing directory or logo file leaves the image empty without logging; only
                // thrown errors reach the warning below.
                if (assemblyDir == null) return;

                string logoPath = Path.Combine(assemblyDir, "Resources", "Icons", "lux_logo-live_RGB.png");
                if (!File.Exists(logoPath)) return;

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(logoPath, UriKind.Absolute);
                // OnLoad decodes the whole image during EndInit, so the file is not kept open and
                // read errors surface inside this try.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();

                LogoImage.Source = bitmap;
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn("[AboutWindow] Could not load logo: " + ex.Message);
            }
        }

        private void GetUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(_downloadUrl);
        }

        private void DocumentationButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://docs.example/docs/lux-live/intro");
        }

        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://docs.example/docs/about/contact");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private static void OpenUrl(string? url)
        {
            // Null or blank URLs are ignored silently, with no log entry or message.
            if (string.IsNullOrWhiteSpace(url)) return;

            // Only ever launch https URLs (the manifest URL is operator-supplied; don't invite
            // javascript:/file:/malicious-scheme execution via UseShellExecute).
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? parsed)
                || parsed.Scheme != Uri.UriSchemeHttps)
            {
                SimpleLogger.Warn($"[AboutWindow] Refusing to open non-https URL: {url}");
                MessageBox.Show(
                    "This link could not be opened because it is not a valid https address.",
                    "LUX", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Passes the parsed, normalized form; UseShellExecute hands it to the shell's
                // default handler instead of starting it as a program path.
                Process.Start(new ProcessStartInfo(parsed.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Launch failures are reported to Sentry and the log, then shown to the user;
                // nothing is rethrown.
                SentryService.Capture(ex);
                SimpleLogger.Error("[AboutWindow] Could not open URL '" + url + "': " + ex.Message);
                MessageBox.Show(
                    $"Could not open the link: {ex.Message}",
                    "LUX", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
