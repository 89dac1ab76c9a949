/*
 * Starts the installer as a user does, through Program with --resume, and checks the window's
 * Welcome page and a whole install run against the stand-in Windows.
 */
using System.Drawing;
using Microsoft.Win32;

namespace PelsaTra.VirtualPrinter.Installer;

public sealed class InstallerFormTests {
    private const string WelcomeTitle = "仮想印刷物ソリューション「ほぼ紙」";
    private const string ResumeBanner = "前のバージョンの削除後、セットアップを再開しました。";

    [Fact]
    public void ResumeOpensWelcomeWithBannerAndDiagramCenteredOnScreen() {
        using var windows = new StandInWindows();
        var program = StandInWindows.StartProgram("--RESUME");
        var form = StandInWindows.WaitForForm(open => StandInWindows.Descendants(open).Any(control => control.Text == WelcomeTitle));

        try {
            form.Invoke(new Action(() => {
                var controls = StandInWindows.Descendants(form).ToList();
                Assert.Contains(controls, control => control.Text == ResumeBanner);

                var pictures = controls.OfType<PictureBox>().ToList();
                Assert.Equal(3, pictures.Count);
                Assert.All(pictures, picture => Assert.Equal(new Point(picture.Left, 0), picture.Location));
                Assert.All(pictures, picture => Assert.Equal(pictures[0].Height, picture.Height));
                var diagram = pictures[0].Parent!;
                var contentWidth = controls.OfType<Label>().First(label => label.Text == ResumeBanner).MaximumSize.Width;
                Assert.Equal(contentWidth, diagram.Width);
                Assert.Equal(diagram.Width, pictures[2].Right);
                Assert.InRange(pictures[2].Width / (double)pictures[1].Width, 1.9, 2.1);

                // The design size at 96 DPI, which fits this screen's working area.
                Assert.Equal(new Size(1000, 760), form.ClientSize);
                var area = Screen.FromControl(form).WorkingArea;
                Assert.InRange(form.Left + form.Width / 2 - (area.Left + area.Width / 2), -1, 1);
                Assert.InRange(form.Top + form.Height / 2 - (area.Top + area.Height / 2), -1, 1);
                var install = controls.OfType<Button>().Single(button => button.Text == "インストール");
                var bottomRight = form.PointToClient(install.Parent!.PointToScreen(new Point(install.Parent.Width, install.Parent.Height)));
                Assert.True(bottomRight.X > form.ClientSize.Width * 0.9 && bottomRight.Y > form.ClientSize.Height * 0.9);
            }));
        }
        finally {
            form.Invoke(new Action(form.Close));
        }

        Assert.True(program.Wait(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task RefusedRestartAfterRemovalClosesTheWindow() {
        using var windows = new StandInWindows();
        await InstallerServices.InstallBundleAsync(InstallerServices.ExtractBundle());
        File.WriteAllText(Path.Combine(windows.State, "restart-pending"), "");

        var program = StandInWindows.StartProgram();
        Answer(DialogResult.OK);
        Answer(DialogResult.Yes);
        Answer(DialogResult.OK);

        Assert.True(program.Wait(TimeSpan.FromSeconds(30)));
        Assert.False(await InstallerServices.IsPackageInstalledAsync());
        Assert.EndsWith("\" --resume", StandInWindows.RunOnceCommand());
    }

    [Fact]
    public void InstallRunsAllStepsLaunchesGuideAndCloses() {
        using var windows = new StandInWindows();
        var dataRoot = Path.Combine(windows.Root, "data");
        using (var resume = Registry.CurrentUser.CreateSubKey(InstallerServices.ResumeKeyPath)) {
            resume.SetValue("DataRoot", dataRoot + Path.DirectorySeparatorChar);
        }

        var program = StandInWindows.StartProgram("--resume");
        var form = StandInWindows.WaitForForm(open => StandInWindows.Descendants(open).Any(control => control.Text == ResumeBanner));
        form.Invoke(new Action(() => StandInWindows.Descendants(form).OfType<Button>().Single(button => button.Text == "インストール").PerformClick()));

        // The Complete page stays for two seconds while the install still counts as running.
        StandInWindows.WaitForForm(open => StandInWindows.Descendants(open).Any(control => control.Text == "インストールが完了しました"));
        form.Invoke(new Action(form.Close));
        Assert.False(form.IsDisposed);

        Assert.True(program.Wait(TimeSpan.FromSeconds(30)));
        Assert.True(form.IsDisposed);
        Assert.True(File.Exists(Path.Combine(windows.State, "packages", "PelsaTra.VirtualPrinter")));
        Assert.True(File.Exists(Path.Combine(windows.State, "printers", "ほぼ紙 仮想プリンター")));
        Assert.Equal("--guide", File.ReadAllText(Path.Combine(windows.State, "launches.log")).Trim());
        Assert.True(File.Exists(Path.Combine(
            windows.Root, "roaming", "Microsoft", "Windows", "Start Menu", "Programs", "ほぼ紙", "ほぼ紙 コントロールパネル.lnk")));
        using (var preferences = Registry.CurrentUser.OpenSubKey(@"Software\PelsaTra\VirtualPrinter")) {
            Assert.Equal(dataRoot, preferences?.GetValue("DataRoot"));
        }

        var log = File.ReadAllText(InstallerServices.InstallLogPath);
        Assert.Contains("Install started.", log);
        Assert.Contains("Install completed.", log);
        Assert.Null(InstallerServices.LoadResumeState());
        Assert.Null(StandInWindows.RunOnceCommand());
    }

    /// <summary>
    /// Waits for the next message box that the installer window owns and closes it with this answer.
    /// </summary>
    private static void Answer(DialogResult answer) {
        Form? box = null;
        StandInWindows.WaitForForm(form => (box = form.OwnedForms.FirstOrDefault(owned => owned.Visible)) != null);
        box!.Invoke(new Action(() => box.DialogResult = answer));
        while (box.Visible) {
            Thread.Sleep(100);
        }
    }
}
