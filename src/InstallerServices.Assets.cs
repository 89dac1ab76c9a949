/*
 * Holds the data folder and creation time kept across the reboot-and-resume step.
 */
using Microsoft.Win32;

namespace PelsaTra.VirtualPrinter.Installer;

internal sealed class InstallerResumeState {
    public string DataRoot { get; set; } = String.Empty;
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;
}
