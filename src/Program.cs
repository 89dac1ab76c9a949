/*
 * Runs the installer window, passing true when any command-line argument matches --resume
 * regardless of case.
 */
namespace PelsaTra.VirtualPrinter.Installer;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();
        Application.Run(new InstallerForm(args.Any(argument => argument.Equals("--resume", StringComparison.OrdinalIgnoreCase))));
    }
}
