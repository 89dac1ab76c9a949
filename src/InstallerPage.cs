/*
 * Declares the wizard's three pages.
 */
namespace PelsaTra.VirtualPrinter.Installer;

internal enum InstallerPage
{
    Welcome,
    Installing,
    Complete
}
