/*
 * Shows a WinForms dialog that installs Revit add-in modules packed as zip archives inside the
 * executable's own manifest resources. Main refuses to start while a Revit process is running,
 * then collects payloads by matching resource names against the module table and reading an
 * R-prefixed version token from each name. The user picks panels and Revit versions, and
 * InstallSelectedAsync runs InstallPayloads on a worker thread. For each selected payload, Install
 * extracts the archive under a per-run temp folder and copies its add-in manifest and data folder
 * into the per-user Revit Addins folder for that version. Progress and the form's state are
 * updated from the worker thread through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PriteVo;

internal static class Program
{
    private const string ProductName = "A.nD Plus Tools";
    /// <summary>
    /// The array order sets the order of the panel checklist, which GetSelectedPanelIds reads back
    /// by index, and the order in which selected payloads are installed; each Id must equal a
    /// module's PanelId.
    /// </summary>
    private static readonly PanelDefinition[] Panels =
    {
        new("qc", "QC"),
        new("review", "Review"),
        new("modeling", "Modeling")
    };
    /// <summary>
    /// TryCreatePayload matches a resource to a module by its prefix and suffix, so a resource only
    /// counts for a module when its name ends with that module's suffix.
    /// </summary>
    private static readonly ModuleDefinition[] Modules =
    {
        new("qc", "A.nD Plus BIM QC", "payload.qc.", ".zip", "Parameter_qc.addin", "Parameter_qc", "A.nD Plus BIM QC.addin", "A.nD Plus BIM QC"),
        new("review", "Model DWG Review", "payload.review.", ".zip", "ModelDwgReviewAddin.addin", "ModelDwgReviewAddin", "ModelDwgReviewAddin.addin", "ModelDwgReviewAddin"),
        new("modeling", "Modeling Tools", "payload.modeling.", "_modeling_tools_1.0.9.zip", "ModelingTools.addin", "ModelingTools", "ModelingTools.addin", "ModelingTools")
    };
    /// <summary>
    /// Uses the informational version when that attribute is present, otherwise the assembly
    /// version cut to three parts, otherwise the literal fallback.
    /// </summary>
    private static readonly string InstallerVersion = Assembly.GetExecutingAssembly()
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)
        ?? "1.0.0";

    [STAThread]
    private static int Main()
    {
        ApplicationConfiguration.Initialize();

        // Any exception here, including a running Revit or an empty payload list, ends in an error
        // box and exit code 1.
        try
        {
            EnsureRevitClosed();

            var payloads = GetPayloads();
            if (payloads.Count == 0)
            {
                throw new InvalidOperationException("No installer payload was found.");
            }

            using var form = new InstallerSelectionForm(payloads);
            form.ShowDialog();
            // ExitCode starts at 0, so closing the dialog without installing also returns 0.
            return form.ExitCode;
        }
        catch (Exception ex)
        {
            ShowMessage(
                "Installation failed.\n\n" + ex.Message,
                $"{ProductName} Installer",
                MessageBoxIcon.Error);
            return 1;
        }
    }

    /// <summary>
    /// The message box gets a hidden, top-most 1x1 owner placed far off-screen so that it comes up
    /// in front of other windows; the owner is disposed as soon as the box closes.
    /// </summary>
    private static void ShowMessage(string text, string caption, MessageBoxIcon icon)
    {
        using var owner = new Form();
        owner.TopMost = true;
        owner.ShowInTaskbar = false;
        owner.StartPosition = FormStartPosition.Manual;
        owner.Size = new System.Drawing.Size(1, 1);
        owner.Location = new System.Drawing.Point(-32000, -32000);
        owner.Show();
        MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon);
    }

    /// <summary>
    /// Resources that match no module or have no version token drop out; the rest are sorted by
    /// panel id, then Revit version, then display name, and the form's version list is built from
    /// the distinct versions.
    /// </summary>
    private static List<Payload> GetPayloads()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceNames = assembly.GetManifestResourceNames();

        return resourceNames
            .Select(TryCreatePayload)
            .Where(payload => payload is not null)
            .Select(payload => payload!)
            .OrderBy(payload => payload.Module.PanelId)
            .ThenBy(payload => payload.RevitVersion)
            .ThenBy(payload => payload.Module.DisplayName)
            .ToList();
    }

    private static Payload? TryCreatePayload(string resourceName)
    {
        // The first module whose prefix and suffix both match wins, and the comparison ignores
        // case.
        var module = Modules.FirstOrDefault(item =>
            resourceName.StartsWith(item.ResourcePrefix, StringComparison.OrdinalIgnoreCase)
            && resourceName.EndsWith(item.ResourceSuffix, StringComparison.OrdinalIgnoreCase));
        if (module is null)
        {
            return null;
        }

        // Example: a name like payload.review.R23.zip splits into payload, review, R23 and zip;
        // R23 is the first part that has three characters, starts with R and has a numeric rest. A
        // name with no such part is skipped.
        var versionToken = resourceName
            .Split('.', '-', '_')
            .FirstOrDefault(part => part.Length == 3 && part.StartsWith("R", StringComparison.OrdinalIgnoreCase) && int.TryParse(part[1..], out _));
        if (versionToken is null)
        {
            return null;
        }

        // The file name runs from the first case-insensitive occurrence of the token to the end,
        // so the example gives R23.zip, and the version string becomes "20" plus the digits, which
        // is 2023.
        var fileStartIndex = resourceName.IndexOf(versionToken, StringComparison.OrdinalIgnoreCase);
        var fileName = resourceName[fileStartIndex..];
        return new Payload(
            module,
            resourceName,
            fileName,
            versionToken.ToUpperInvariant(),
            "20" + versionToken[1..]);
    }

    /// <summary>
    /// Reports exactly four status messages, which InstallPayloads counts as four progress steps
    /// per payload. An invalid archive layout throws before anything is written under the Addins
    /// folder.
    /// </summary>
    private static void Install(
        Payload payload,
        string tempRoot,
        Action<string>? reportStatus = null)
    {
        reportStatus?.Invoke($"{payload.Module.DisplayName} / Revit {payload.RevitVersion}: preparing package");

        // Each payload extracts into its own folder keyed by short version, panel id and target
        // folder name, so payloads in the same run do not share an extraction directory.
        var extractRoot = Path.Combine(tempRoot, payload.ShortVersion, payload.Module.PanelId, payload.Module.TargetFolderName);
        Directory.CreateDirectory(extractRoot);

        reportStatus?.Invoke($"{payload.Module.DisplayName} / Revit {payload.RevitVersion}: extracting installer package");
        var archivePath = Path.Combine(extractRoot, payload.ResourceFileName);
        // The embedded archive is first written to disk because ZipFile.ExtractToDirectory works
        // on a file path.
        using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(payload.ResourceName)
               ?? throw new InvalidOperationException($"Unable to open resource: {payload.ResourceName}"))
        using (var fileStream = File.Create(archivePath))
        {
            resourceStream.CopyTo(fileStream);
        }

        var extractedDir = Path.Combine(extractRoot, "payload");
        // ExtractToDirectory throws if files already exist at their targets; the per-run GUID temp
        // root gives it an empty folder.
        ZipFile.ExtractToDirectory(archivePath, extractedDir);

        var extractedAddin = Path.Combine(extractedDir, payload.Module.SourceAddinFileName);
        var extractedDataDir = Path.Combine(extractedDir, payload.Module.SourceFolderName);
        // The archive must contain the expected manifest file and data folder at its root;
        // anything else aborts the whole run.
        if (!File.Exists(extractedAddin) || !Directory.Exists(extractedDataDir))
        {
            throw new InvalidOperationException($"Installer package structure is invalid: {payload.Module.DisplayName} / Revit {payload.RevitVersion}");
        }

        // Target is the roaming per-user Revit Addins folder for the four-digit version, for
        // example Addins\2023.
        var addinsRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Autodesk",
            "Revit",
            "Addins",
            payload.RevitVersion);
        Directory.CreateDirectory(addinsRoot);

        var targetAddin = Path.Combine(addinsRoot, payload.Module.TargetAddinFileName);
        var targetDataDir = Path.Combine(addinsRoot, payload.Module.TargetFolderName);

        reportStatus?.Invoke($"{payload.Module.DisplayName} / Revit {payload.RevitVersion}: updating files");
        // The data folder is copied before the manifest, so the manifest is only put in place once
        // its files are there.
        CopyDirectory(extractedDataDir, targetDataDir);
        File.Copy(extractedAddin, targetAddin, overwrite: true);

        reportStatus?.Invoke($"{payload.Module.DisplayName} / Revit {payload.RevitVersion}: completed");
    }

    /// <summary>
    /// Merges the source tree into the destination, overwriting files that have the same name;
    /// files that exist only in the destination are left as they are.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string destinationDir)
    {
        Directory.CreateDirectory(destinationDir);

        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var destination = Path.Combine(destinationDir, Path.GetFileName(file));
            File.Copy(file, destination, overwrite: true);
        }

        foreach (var subDir in Directory.GetDirectories(sourceDir))
        {
            var destination = Path.Combine(destinationDir, Path.GetFileName(subDir));
            CopyDirectory(subDir, destination);
        }
    }

    private static void EnsureRevitClosed()
    {
        // Matches any running process named Revit, whatever its version.
        if (Process.GetProcessesByName("Revit").Any())
        {
            throw new InvalidOperationException("Close Revit before running this installer.");
        }
    }

    private static string GetPanelName(string panelId)
    {
        // Falls back to the raw id when no panel has that id.
        return Panels.FirstOrDefault(panel => panel.Id == panelId)?.DisplayName ?? panelId;
    }

    private static bool IsRevitInstalled(string version)
    {
        // Only the fixed default install path is checked, so a Revit installed elsewhere is
        // reported as absent and its version starts unchecked.
        const string programFilesRoot = @"C:\Program Files\Autodesk";
        return File.Exists(Path.Combine(programFilesRoot, $"Revit {version}", "Revit.exe"));
    }

    private static void TryDeleteDirectory(string path)
    {
        // Cleanup failures are ignored, so a locked temp file neither hides the install's own
        // exception nor turns a success into a failure.
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
        }
    }

    private sealed class InstallerSelectionForm : Form
    {
        private readonly List<Payload> _payloads;
        /// <summary>
        /// Index-aligned with the items in _versionList, which GetSelectedVersions relies on.
        /// </summary>
        private readonly List<string> _versions;
        private readonly CheckedListBox _panelList = new();
        private readonly CheckedListBox _versionList = new();
        private readonly ProgressBar _progressBar = new();
        private readonly Label _progressLabel = new();
        private readonly Button _installButton = new();
        private readonly Button _cancelButton = new();
        /// <summary>
        /// True from the start of an install until it fails. After a success it is never cleared,
        /// and closing then goes through because DialogResult is OK.
        /// </summary>
        private bool _isInstalling;
        public int ExitCode { get; private set; }

        public InstallerSelectionForm(List<Payload> payloads)
        {
            _payloads = payloads;
            _versions = payloads.Select(payload => payload.RevitVersion).Distinct().Order().ToList();

            Text = $"{ProductName} Installer v{InstallerVersion}";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(560, 452);

            var title = new Label
            {
                Text = "Select panels and Revit versions to install.",
                AutoSize = false,
                Left = 18,
                Top = 16,
                Width = 520,
                Height = 24,
                Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold)
            };

            var panelLabel = new Label
            {
                Text = "Panels",
                Left = 18,
                Top = 54,
                Width = 240,
                Height = 20
            };

            _panelList.Left = 18;
            _panelList.Top = 78;
            _panelList.Width = 245;
            _panelList.Height = 220;
            _panelList.CheckOnClick = true;
            foreach (var panel in Panels)
            {
                // Every panel starts checked, and item positions match the Panels array.
                _panelList.Items.Add(panel.DisplayName, CheckState.Checked);
            }

            var versionLabel = new Label
            {
                Text = "Revit Versions",
                Left = 296,
                Top = 54,
                Width = 240,
                Height = 20
            };

            _versionList.Left = 296;
            _versionList.Top = 78;
            _versionList.Width = 245;
            _versionList.Height = 220;
            _versionList.CheckOnClick = true;
            foreach (var version in _versions)
            {
                // Versions whose Revit.exe exists at the default path start checked.
                _versionList.Items.Add(version, IsRevitInstalled(version) ? CheckState.Checked : CheckState.Unchecked);
            }

            var note = new Label
            {
                Text = "Detected Revit versions are selected by default.",
                AutoSize = false,
                Left = 18,
                Top = 306,
                Width = 520,
                Height = 22
            };

            _progressLabel.Text = "Ready to install.";
            _progressLabel.AutoSize = false;
            _progressLabel.Left = 18;
            _progressLabel.Top = 334;
            _progressLabel.Width = 520;
            _progressLabel.Height = 20;

            _progressBar.Left = 18;
            _progressBar.Top = 360;
            _progressBar.Width = 522;
            _progressBar.Height = 20;
            _progressBar.Minimum = 0;
            _progressBar.Maximum = 100;
            _progressBar.Value = 0;

            _installButton.Text = "Install";
            _installButton.Left = 362;
            _installButton.Top = 404;
            _installButton.Width = 84;
            _installButton.Height = 30;
            // The async handler awaits InstallSelectedAsync, which catches its own exceptions, so
            // a failed install is reported by a message box.
            _installButton.Click += async (_, _) => await InstallSelectedAsync();

            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Left = 456;
            _cancelButton.Top = 404;
            _cancelButton.Width = 84;
            _cancelButton.Height = 30;
            _cancelButton.Click += (_, _) => Close();

            Controls.AddRange([
                title,
                panelLabel,
                _panelList,
                versionLabel,
                _versionList,
                note,
                _progressLabel,
                _progressBar,
                _installButton,
                _cancelButton
            ]);

            AcceptButton = _installButton;
            CancelButton = _cancelButton;
            // Blocks closing, for example through the title-bar button, while an install runs,
            // unless the form is closing with an OK result after success.
            FormClosing += (_, e) => e.Cancel |= _isInstalling && DialogResult != DialogResult.OK;
        }

        private async Task InstallSelectedAsync()
        {
            var selectedPanelIds = GetSelectedPanelIds();
            var selectedVersions = GetSelectedVersions();

            if (selectedPanelIds.Count == 0 || selectedVersions.Count == 0)
            {
                ShowMessage(
                    "Select at least one panel and one Revit version.",
                    $"{ProductName} Installer v{InstallerVersion}",
                    MessageBoxIcon.Information);
                return;
            }

            // Orders by position in Panels rather than alphabetically by id, then by version.
            var selectedPayloads = _payloads
                .Where(payload =>
                    selectedPanelIds.Contains(payload.Module.PanelId)
                    && selectedVersions.Contains(payload.RevitVersion))
                .OrderBy(payload => Array.FindIndex(Panels, panel => panel.Id == payload.Module.PanelId))
                .ThenBy(payload => payload.RevitVersion)
                .ToList();

            if (selectedPayloads.Count == 0)
            {
                ShowMessage(
                    "No payload matched the selected panels and Revit versions.",
                    $"{ProductName} Installer v{InstallerVersion}",
                    MessageBoxIcon.Error);
                return;
            }

            SetInstallingState(true);
            _progressBar.Value = 0;
            _progressLabel.Text = "Starting installation...";

            try
            {
                // File work runs off the UI thread so the form keeps repainting; the UI thread
                // resumes after the await.
                await Task.Run(() => InstallPayloads(selectedPayloads, selectedPanelIds, selectedVersions));
                ExitCode = 0;
                SetProgress(100, "Installation completed.");
                ShowMessage(
                    $"{ProductName} v{InstallerVersion} installation completed.\n\nPanels: {string.Join(", ", selectedPanelIds.Select(GetPanelName))}\nRevit versions: {string.Join(", ", selectedVersions)}",
                    $"{ProductName} Installer",
                    MessageBoxIcon.Information);
                // _isInstalling is still true here, so DialogResult is set to OK first and the
                // FormClosing guard lets Close go through.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                ExitCode = 1;
                // Leaves the bar at the last value reached, so the user can see how far the run
                // got.
                SetProgress(_progressBar.Value, "Installation failed.");
                ShowMessage(
                    "Installation failed.\n\n" + ex.Message,
                    $"{ProductName} Installer",
                    MessageBoxIcon.Error);
                // Controls are re-enabled only after a failure, so the user can change the
                // selection and try again.
                SetInstallingState(false);
            }
        }

        /// <summary>
        /// Runs on a worker thread. The temp root is removed in finally whether or not the installs
        /// succeed, and an exception from Install stops the remaining payloads.
        /// </summary>
        private void InstallPayloads(
            List<Payload> selectedPayloads,
            List<string> selectedPanelIds,
            List<string> selectedVersions)
        {
            // One step for preparation, four per payload, one for the summary. Example: two
            // payloads give 10 steps, so the first report shows 10% and the summary 100%.
            var totalSteps = Math.Max(1, selectedPayloads.Count * 4 + 2);
            var currentStep = 0;
            var tempRoot = Path.Combine(Path.GetTempPath(), "PriteVo", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempRoot);

            try
            {
                Report(++currentStep, totalSteps, "Preparing temporary installation files...");

                foreach (var payload in selectedPayloads)
                {
                    // The closure updates currentStep on the worker thread. It is capped at
                    // totalSteps minus 1, so only the final summary reaches 100%.
                    Install(payload, tempRoot, status =>
                    {
                        currentStep += 1;
                        Report(Math.Min(currentStep, totalSteps - 1), totalSteps, status);
                    });
                }

                Report(totalSteps, totalSteps, $"Installed {selectedPanelIds.Count} panel(s) for Revit {string.Join(", ", selectedVersions)}.");
            }
            finally
            {
                TryDeleteDirectory(tempRoot);
            }
        }

        private void Report(int currentStep, int totalSteps, string message)
        {
            // Rounds to the nearest percent, for example step 1 of 6 gives 16.67, shown as 17.
            var percent = (int)Math.Round((currentStep * 100.0) / totalSteps);
            SetProgress(Math.Clamp(percent, 0, 100), $"[{currentStep}/{totalSteps}] {message}");
        }

        private void SetProgress(int percent, string message)
        {
            // Calls from the worker thread are queued to the UI thread with BeginInvoke and do not
            // wait, so updates are applied in the order they were posted.
            if (InvokeRequired)
            {
                BeginInvoke(() => SetProgress(percent, message));
                return;
            }

            _progressBar.Value = Math.Clamp(percent, _progressBar.Minimum, _progressBar.Maximum);
            _progressLabel.Text = message;
        }

        private void SetInstallingState(bool isInstalling)
        {
            if (InvokeRequired)
            {
                BeginInvoke(() => SetInstallingState(isInstalling));
                return;
            }

            // Disabling Cancel together with the FormClosing guard keeps the user from closing the
            // dialog in the middle of a copy.
            _isInstalling = isInstalling;
            _panelList.Enabled = !isInstalling;
            _versionList.Enabled = !isInstalling;
            _installButton.Enabled = !isInstalling;
            _cancelButton.Enabled = !isInstalling;
            UseWaitCursor = isInstalling;
        }

        private List<string> GetSelectedPanelIds()
        {
            // CheckedIndices are positions in the list, and they map straight to Panels because
            // the items were added in array order.
            return _panelList.CheckedIndices
                .Cast<int>()
                .Select(index => Panels[index].Id)
                .ToList();
        }

        private List<string> GetSelectedVersions()
        {
            return _versionList.CheckedIndices
                .Cast<int>()
                .Select(index => _versions[index])
                .ToList();
        }
    }
}
