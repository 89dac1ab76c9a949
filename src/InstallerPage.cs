/*
 * Declares the wizard's three pages and an immutable value pairing a command's exit code with its
 * two output texts.
 */
namespace PelsaTra.VirtualPrinter.Installer;

internal enum InstallerPage
{
    Welcome,
    Installing,
    Complete
}

internal readonly record struct ProcessResult(int ExitCode, string StandardOutput, string StandardError);
