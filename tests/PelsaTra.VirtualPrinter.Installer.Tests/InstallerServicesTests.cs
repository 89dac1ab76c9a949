/*
 * Checks the reinstall-and-restart job and the rules that the install steps rest on, against the
 * stand-in Windows.
 */
using Microsoft.Win32;

namespace PelsaTra.VirtualPrinter.Installer;

public sealed class InstallerServicesTests {
    [Fact]
    public async Task ReinstallRemovesPackageRegistersResumeAndRestarts() {
        using var windows = new StandInWindows();
        var dataRoot = Path.Combine(windows.Root, "data");
        await InstallerServices.InstallBundleAsync(InstallerServices.ExtractBundle());
        Assert.True(await InstallerServices.IsPackageInstalledAsync());

        await InstallerServices.PrepareReinstallAndRebootAsync(dataRoot);

        Assert.False(await InstallerServices.IsPackageInstalledAsync());
        Assert.Equal(dataRoot, InstallerServices.LoadResumeState()?.DataRoot);
        var command = StandInWindows.RunOnceCommand()!;
        Assert.EndsWith("\" --resume", command);
        var copy = command.Split('"')[1];
        Assert.StartsWith(Path.Combine(windows.Root, "local", "PelsaTra", "VirtualPrinter"), copy);
        Assert.Equal(File.ReadAllBytes(Application.ExecutablePath), File.ReadAllBytes(copy));

        // The first restart is still pending, so Windows refuses another; setup resumes after it.
        await Assert.ThrowsAsync<OperationCanceledException>(() => InstallerServices.PrepareReinstallAndRebootAsync(dataRoot));
        Assert.Equal(dataRoot, InstallerServices.LoadResumeState()?.DataRoot);
    }

    [Fact]
    public async Task RefusedPackageThrowsWindowsErrorText() {
        using var windows = new StandInWindows();
        var bundle = Path.Combine(windows.Root, "broken.msixbundle");
        Directory.CreateDirectory(windows.Root);
        File.WriteAllText(bundle, "Printer=x\n");

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => InstallerServices.InstallBundleAsync(bundle));
        Assert.Contains("has no identity", error.Message);
    }

    [Fact]
    public void NormalizeDataRootRejectsBlankAndDropsTrailingSeparatorExceptAtRoot() {
        Assert.ThrowsAny<ArgumentException>(() => InstallerServices.NormalizeDataRoot("  "));
        var root = Path.GetPathRoot(Path.GetTempPath())!;
        Assert.Equal(root, InstallerServices.NormalizeDataRoot(root));
        var folder = Path.Combine(Path.GetTempPath(), "data");
        Assert.Equal(folder, InstallerServices.NormalizeDataRoot(" " + folder + Path.DirectorySeparatorChar + " "));
    }

    [Fact]
    public void BlankSavedDataRootGivesNoResumeState() {
        using var windows = new StandInWindows();
        using (var resume = Registry.CurrentUser.CreateSubKey(InstallerServices.ResumeKeyPath)) {
            resume.SetValue("DataRoot", " ");
        }

        Assert.Null(InstallerServices.LoadResumeState());
    }

    [Fact]
    public async Task PrinterThatNeverAppearsGivesFalse() {
        using var windows = new StandInWindows();

        Assert.False(await InstallerServices.WaitForPrinterAsync(TimeSpan.FromSeconds(1)));
    }
}
