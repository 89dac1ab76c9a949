/*
 * Holds the data folder and creation time kept across the reboot-and-resume step.
 * InstallerServices keeps them in the registry with the command that resumes setup after the reboot.
 */
using System.Globalization;
using Microsoft.Win32;

namespace PelsaTra.VirtualPrinter.Installer;

internal sealed class InstallerResumeState {
    public string DataRoot { get; set; } = String.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;
}

internal static partial class InstallerServices {
    internal const string ResumeKeyPath = ProductKeyPath + @"\Installer\Resume";
    internal const string RunOnceKeyPath = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
    internal const string RunOnceValueName = "PelsaTraVirtualPrinterInstaller";

    /// <summary>
    /// Null when no resume key exists or its DataRoot is blank.
    /// </summary>
    public static InstallerResumeState? LoadResumeState() {
        using var key = Registry.CurrentUser.OpenSubKey(ResumeKeyPath);
        if (key?.GetValue("DataRoot") is not string dataRoot || string.IsNullOrWhiteSpace(dataRoot)) {
            return null;
        }

        var state = new InstallerResumeState { DataRoot = dataRoot };
        if (DateTimeOffset.TryParse(key.GetValue("CreatedAt") as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var createdAt)) {
            state.CreatedAt = createdAt;
        }

        return state;
    }

    /// <summary>
    /// Saves the state and registers the given command to run once at the next sign-in.
    /// </summary>
    private static void SaveResumeState(InstallerResumeState state, string resumeCommand) {
        using (var key = Registry.CurrentUser.CreateSubKey(ResumeKeyPath)) {
            key.SetValue("DataRoot", state.DataRoot);
            key.SetValue("CreatedAt", state.CreatedAt.ToString("O", CultureInfo.InvariantCulture));
        }

        using var runOnce = Registry.CurrentUser.CreateSubKey(RunOnceKeyPath);
        runOnce.SetValue(RunOnceValueName, resumeCommand);
    }

    public static void ClearResumeState() {
        Registry.CurrentUser.DeleteSubKeyTree(ResumeKeyPath, throwOnMissingSubKey: false);
        using var runOnce = Registry.CurrentUser.OpenSubKey(RunOnceKeyPath, writable: true);
        runOnce?.DeleteValue(RunOnceValueName, throwOnMissingValue: false);
    }
}
