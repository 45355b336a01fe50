/*
 * Installs a Revit add-in into the per-user Addins folder for each Revit version the user picks.
 * Main refuses to run while a process named Revit exists. It then shows InstallerSelectionForm
 * with detected versions prechecked. For each chosen InstallerTarget it extracts the matching
 * embedded zip into a fresh temp folder, and InstallVersion replaces the old files with the new
 * ones. Deletes and copies go through helpers that clear read-only attributes and retry on IO or
 * access errors, and any exception ends the run with an error box and exit code 1.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace TypeEditorInstaller;

internal static class Program
{
    internal static readonly string InstallerVersion = Assembly.GetExecutingAssembly()
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)
        ?? "1.0.0";
    /// <summary>
    /// Total attempts, not extra retries: 3 attempts with 500 ms sleeps after the first two, so a
    /// locked file is waited on for about one second before failing.
    /// </summary>
    private const int FileOperationRetryCount = 3;
    private const int FileOperationRetryDelayMilliseconds = 500;
    private const string VendorFolderName = "PeldeZa Plus BIM QC";
    private const string AddinFileName = "PeldeZa Plus BIM QC.addin";
    /// <summary>
    /// Manifest and folder names from the package layout, removed from the target so an older
    /// install under these names does not load alongside the renamed one.
    /// </summary>
    private static readonly string[] LegacyAddinFileNames = ["Parameter_qc.addin"];
    private static readonly string[] LegacyFolderNames = ["Parameter_qc"];
    /// <summary>
    /// Each entry pairs an Addins subfolder name with the suffix of the embedded zip holding that
    /// version's build; the form lists them in this order.
    /// </summary>
    private static readonly InstallerTarget[] SupportedVersions =
    [
        new("2021", "R21.zip"),
        new("2022", "R22.zip"),
        new("2023", "R23.zip"),
        new("2024", "R24.zip"),
        new("2025", "R25.zip"),
        new("2026", "R26.zip")
    ];

    [STAThread]
    private static int Main()
    {
        ApplicationConfiguration.Initialize();

        try
        {
            // Checked before the dialog and again inside InstallVersion, because Revit may be
            // started while the dialog is open.
            EnsureRevitClosed();

            using var form = new InstallerSelectionForm(SupportedVersions);
            if (form.ShowDialog() != DialogResult.OK)
            {
                // Cancel or closing the window is not an error, so the exit code is still 0.
                return 0;
            }

            var selectedVersions = form.GetSelectedVersions();
            if (selectedVersions.Count == 0)
            {
                MessageBox.Show("Select at least one Revit version to install.", $"PeldeZa Plus BIM QC Installer v{InstallerVersion}", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 0;
            }

            // A new GUID folder per run means ZipFile.ExtractToDirectory never meets files left
            // over from an earlier run, which would make it throw.
            var tempRoot = Path.Combine(Path.GetTempPath(), "TypeEditorInstaller", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempRoot);

            try
            {
                // Versions install one after another; an exception here leaves earlier versions
                // installed and skips the rest, then falls through to the outer catch.
                foreach (var version in selectedVersions)
                {
                    InstallVersion(version.RevitVersion, version.ResourceFileName, tempRoot);
                }
            }
            finally
            {
                // Runs on success and failure alike; TryDeleteDirectory swallows errors so cleanup
                // cannot hide the real exception.
                TryDeleteDirectory(tempRoot);
            }

            var installedVersions = string.Join(", ", selectedVersions.Select(version => version.RevitVersion));
            MessageBox.Show($"PeldeZa Plus BIM QC installation is complete.\n\nInstalled versions: {installedVersions}", $"PeldeZa Plus BIM QC Installer v{InstallerVersion}", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 0;
        }
        catch (Exception ex)
        {
            MessageBox.Show($"An error occurred during installation.\n\n{ex.Message}", $"PeldeZa Plus BIM QC Installer v{InstallerVersion}", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    private static void EnsureRevitClosed()
    {
        // Matches by process name only, so any process named Revit blocks installation.
        if (Process.GetProcessesByName("Revit").Any())
        {
            throw new InvalidOperationException("Revit is currently running. Close Revit and run the installer again.");
        }
    }

    private static void InstallVersion(string revitVersion, string resourceFileName, string tempRoot)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Matches by suffix because manifest resource names carry a namespace prefix; the first
        // name ending in, e.g., "R23.zip" is used.
        var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name =>
            name.EndsWith(resourceFileName, StringComparison.OrdinalIgnoreCase));

        if (resourceName is null)
        {
            throw new FileNotFoundException($"Installer resource not found: {resourceFileName}");
        }

        var packagePath = Path.Combine(tempRoot, resourceFileName);
        using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
        {
            if (resourceStream is null)
            {
                throw new InvalidOperationException($"Unable to open resource stream: {resourceName}");
            }

            // The stream is written to disk because ZipFile.ExtractToDirectory takes a file path;
            // the using block closes the file before extraction reads it.
            using var fileStream = File.Create(packagePath);
            resourceStream.CopyTo(fileStream);
        }

        // Each version extracts to its own folder, e.g. "R23", so several versions can share one
        // tempRoot.
        var extractRoot = Path.Combine(tempRoot, Path.GetFileNameWithoutExtension(resourceFileName));
        ZipFile.ExtractToDirectory(packagePath, extractRoot);

        var targetAddinFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Autodesk",
            "Revit",
            "Addins",
            revitVersion);

        Directory.CreateDirectory(targetAddinFolder);

        // The package ships under the legacy names; they are renamed on copy to AddinFileName and
        // VendorFolderName in the target.
        var packageAddinPath = Path.Combine(extractRoot, "Parameter_qc.addin");
        var packageRuntimeFolder = Path.Combine(extractRoot, "Parameter_qc");
        var targetAddinPath = Path.Combine(targetAddinFolder, AddinFileName);
        var targetRuntimeFolder = Path.Combine(targetAddinFolder, VendorFolderName);

        // Validated before anything is deleted, so a malformed package leaves the existing
        // installation untouched.
        if (!File.Exists(packageAddinPath) || !Directory.Exists(packageRuntimeFolder))
        {
            throw new InvalidOperationException($"Installer package structure is invalid for Revit {revitVersion}");
        }

        EnsureRevitClosed();

        // The old runtime folder is removed rather than overwritten, so files dropped from the new
        // build do not remain behind.
        if (Directory.Exists(targetRuntimeFolder))
        {
            DeleteDirectory(targetRuntimeFolder);
        }

        if (File.Exists(targetAddinPath))
        {
            DeleteFile(targetAddinPath);
        }

        foreach (var legacyAddinFileName in LegacyAddinFileNames)
        {
            var legacyAddinPath = Path.Combine(targetAddinFolder, legacyAddinFileName);
            if (File.Exists(legacyAddinPath))
            {
                DeleteFile(legacyAddinPath);
            }
        }

        foreach (var legacyFolderName in LegacyFolderNames)
        {
            var legacyRuntimeFolder = Path.Combine(targetAddinFolder, legacyFolderName);
            if (Directory.Exists(legacyRuntimeFolder))
            {
                DeleteDirectory(legacyRuntimeFolder);
            }
        }

        // The runtime files are copied before the manifest, so the manifest only appears once the
        // files it points to are in place.
        CopyDirectory(packageRuntimeFolder, targetRuntimeFolder);
        CopyFile(packageAddinPath, targetAddinPath);
    }

    /// <summary>
    /// Recursive copy: files at this level first, then each subdirectory with the same name under
    /// the destination. Existing destination files are overwritten through CopyFile.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string destinationDir)
    {
        Directory.CreateDirectory(destinationDir);

        foreach (var sourceFile in Directory.GetFiles(sourceDir))
        {
            var fileName = Path.GetFileName(sourceFile);
            CopyFile(sourceFile, Path.Combine(destinationDir, fileName));
        }

        foreach (var subDir in Directory.GetDirectories(sourceDir))
        {
            var directoryName = Path.GetFileName(subDir);
            CopyDirectory(subDir, Path.Combine(destinationDir, directoryName));
        }
    }

    private static void DeleteDirectory(string path)
    {
        // Read-only entries would make the recursive delete fail with an access error, so
        // attributes are reset first.
        ClearAttributes(path);
        RetryFileOperation(() => Directory.Delete(path, true), $"Unable to delete existing installation folder: {path}");
    }

    private static void DeleteFile(string path)
    {
        ClearAttributes(path);
        RetryFileOperation(() => File.Delete(path), $"Unable to delete existing file: {path}");
    }

    private static void CopyFile(string sourcePath, string destinationPath)
    {
        // A read-only destination would make the overwrite throw, so its attributes are reset
        // first; a missing destination needs nothing.
        if (File.Exists(destinationPath))
        {
            ClearAttributes(destinationPath);
        }

        RetryFileOperation(() => File.Copy(sourcePath, destinationPath, overwrite: true), $"Unable to copy file to: {destinationPath}");
    }

    /// <summary>
    /// Accepts a file or a directory path. A file is reset alone; a directory has every nested file
    /// and folder and then itself set to Normal. A path that does not exist is ignored.
    /// </summary>
    private static void ClearAttributes(string path)
    {
        if (File.Exists(path))
        {
            File.SetAttributes(path, FileAttributes.Normal);
            return;
        }

        if (!Directory.Exists(path))
        {
            return;
        }

        foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }

        foreach (var directory in Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories))
        {
            File.SetAttributes(directory, FileAttributes.Normal);
        }

        File.SetAttributes(path, FileAttributes.Normal);
    }

    /// <summary>
    /// Only IOException and UnauthorizedAccessException are retried. On the last attempt they are
    /// wrapped in an IOException carrying failureMessage and the original as inner exception; any
    /// other exception type propagates at once without a retry.
    /// </summary>
    private static void RetryFileOperation(Action operation, string failureMessage)
    {
        for (var attempt = 1; attempt <= FileOperationRetryCount; attempt++)
        {
            try
            {
                operation();
                return;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && attempt < FileOperationRetryCount)
            {
                Thread.Sleep(FileOperationRetryDelayMilliseconds);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                throw new IOException($"{failureMessage}\nClose Revit and check whether the file is locked or permission-protected.", ex);
            }
        }
    }

    /// <summary>
    /// Best-effort cleanup: any failure is ignored, leaving the temp folder in place.
    /// </summary>
    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch
        {
        }
    }
}

/// <summary>
/// RevitVersion names the Addins subfolder and the form entry; ResourceFileName is the suffix
/// matched against embedded resource names.
/// </summary>
internal sealed record InstallerTarget(string RevitVersion, string ResourceFileName);

internal sealed class InstallerSelectionForm : Form
{
    /// <summary>
    /// Same order as the list box items, which GetSelectedVersions depends on to map checked
    /// indices back to targets.
    /// </summary>
    private readonly List<InstallerTarget> _targets;
    private readonly CheckedListBox _versionList = new();
    private readonly Button _installButton = new();
    private readonly Button _cancelButton = new();
    private readonly Label _descriptionLabel = new();

    public InstallerSelectionForm(IEnumerable<InstallerTarget> supportedVersions)
    {
        _targets = supportedVersions.ToList();
        Text = $"PeldeZa Plus BIM QC Installer v{Program.InstallerVersion}";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(420, 360);

        _descriptionLabel.AutoSize = false;
        _descriptionLabel.Text = $"Detected Revit versions are preselected.\nSelect the versions you want to install the QC panel for.\nVersion {Program.InstallerVersion}";
        _descriptionLabel.SetBounds(16, 16, 388, 40);

        _versionList.CheckOnClick = true;
        _versionList.SetBounds(16, 64, 388, 220);

        foreach (var target in _targets)
        {
            var isDetected = IsRevitInstalled(target.RevitVersion);
            // The second argument sets the initial check, so versions found on this machine start
            // selected and the user can still change them.
            _versionList.Items.Add($"Revit {target.RevitVersion}", isDetected);
        }

        _installButton.Text = "Install";
        // Setting DialogResult on the buttons makes a click close the dialog with that result,
        // which Main reads from ShowDialog.
        _installButton.DialogResult = DialogResult.OK;
        _installButton.SetBounds(228, 300, 84, 32);

        _cancelButton.Text = "Cancel";
        _cancelButton.DialogResult = DialogResult.Cancel;
        _cancelButton.SetBounds(320, 300, 84, 32);

        Controls.Add(_descriptionLabel);
        Controls.Add(_versionList);
        Controls.Add(_installButton);
        Controls.Add(_cancelButton);

        AcceptButton = _installButton;
        CancelButton = _cancelButton;
    }

    public List<InstallerTarget> GetSelectedVersions()
    {
        // CheckedIndices are positions in the list box. They map to _targets only because the
        // items were added from _targets in order, so both lists must keep the same order.
        return _versionList.CheckedIndices.Cast<int>().Select(index => _targets[index]).ToList();
    }

    /// <summary>
    /// Treats a version as installed if Revit.exe exists in the fixed default folder or under an
    /// install location recorded in the registry.
    /// </summary>
    private static bool IsRevitInstalled(string version)
    {
        const string DefaultProgramFiles = @"C:\Program Files\Autodesk";

        var defaultPath = Path.Combine(DefaultProgramFiles, $"Revit {version}", "Revit.exe");
        if (File.Exists(defaultPath))
        {
            return true;
        }

        // Both the 64-bit and the 32-bit (WOW6432Node) registry locations are checked.
        var registryKeyPaths = new[]
        {
            $@"SOFTWARE\Autodesk\Revit\Autodesk Revit {version}",
            $@"SOFTWARE\WOW6432Node\Autodesk\Revit\Autodesk Revit {version}"
        };

        foreach (var registryKeyPath in registryKeyPaths)
        {
            using var key = Registry.LocalMachine.OpenSubKey(registryKeyPath);
            // InstallationLocation wins when present; otherwise InstallLocation is used. A missing
            // key gives null, which the whitespace check rejects.
            var installLocation = key?.GetValue("InstallationLocation") as string ?? key?.GetValue("InstallLocation") as string;
            if (!string.IsNullOrWhiteSpace(installLocation) && File.Exists(Path.Combine(installLocation, "Revit.exe")))
            {
                return true;
            }
        }

        return false;
    }
}
