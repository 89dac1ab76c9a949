/*
 * Applies the application-wide WinForms settings before the first window is created, as the
 * generated ApplicationConfiguration does on newer .NET.
 */
namespace PelsaTra.VirtualPrinter.Installer;

internal static class ApplicationConfiguration {
    public static void Initialize() {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
