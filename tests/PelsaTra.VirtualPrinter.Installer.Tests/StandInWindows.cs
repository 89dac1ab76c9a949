/*
 * Gives one test its own stand-in Windows: a state folder for stubs/powershell.exe, its own local
 * and roaming application data, and no registry keys of the installer before or after it. Tests
 * run one at a time, as they share the environment and the registry.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Win32;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelsaTra.VirtualPrinter.Installer;

internal sealed class StandInWindows : IDisposable {
    private static readonly string[] Variables = { "WINDOWS_STAND_IN", "XDG_DATA_HOME", "XDG_CONFIG_HOME" };
    private static readonly MethodInfo Main = typeof(InstallerForm).Assembly.GetType("PelsaTra.VirtualPrinter.Installer.Program")!
        .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
    private static readonly BlockingCollection<Action> Starts = new();
    private readonly string?[] _saved = Variables.Select(Environment.GetEnvironmentVariable).ToArray();

    static StandInWindows() {
        var thread = new Thread(() => {
            foreach (var start in Starts.GetConsumingEnumerable()) {
                start();
            }
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    public StandInWindows() {
        Environment.SetEnvironmentVariable("WINDOWS_STAND_IN", State);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "roaming"));
        RemoveRegistryKeys();
    }

    public string Root { get; } = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The state folder of stubs/powershell.exe: packages/, printers/ and launches.log.
    /// </summary>
    public string State => Path.Combine(Root, "windows");

    public static string? RunOnceCommand() {
        using var key = Registry.CurrentUser.OpenSubKey(InstallerServices.RunOnceKeyPath);
        return key?.GetValue(InstallerServices.RunOnceValueName) as string;
    }

    /// <summary>
    /// Runs Program.Main with these arguments, as a user starts the installer, and returns its
    /// end. Every run takes the same UI thread, as Mono posts awaited work of every window to the
    /// thread of the first one.
    /// </summary>
    public static Task StartProgram(params string[] args) {
        var end = new TaskCompletionSource<bool>();
        Starts.Add(() => {
            try {
                Main.Invoke(null, new object[] { args });
                end.SetResult(true);
            }
            catch (Exception ex) {
                end.SetException(ex);
            }
        });
        return end.Task;
    }

    /// <summary>
    /// Waits until the open installer window meets the condition, read on its UI thread, and
    /// returns that window.
    /// </summary>
    public static Form WaitForForm(Func<Form, bool> condition) {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < deadline) {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open is InstallerForm);
            if (form is { IsHandleCreated: true, Visible: true } && (bool)form.Invoke(new Func<bool>(() => condition(form)))) {
                return form;
            }

            Thread.Sleep(100);
        }

        throw new TimeoutException("The installer window did not reach the expected state.");
    }

    public static IEnumerable<Control> Descendants(Control root) {
        return root.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }

    public void Dispose() {
        RemoveRegistryKeys();
        for (var i = 0; i < Variables.Length; i++) {
            Environment.SetEnvironmentVariable(Variables[i], _saved[i]);
        }

        try {
            Directory.Delete(Root, recursive: true);
        }
        catch (IOException) {
        }
    }

    private static void RemoveRegistryKeys() {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\PelsaTra", throwOnMissingSubKey: false);
        InstallerServices.ClearResumeState();
    }
}
