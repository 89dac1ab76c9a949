/*
 * Converts layout sizes given in logical units at 96 DPI into pixels for a control's display, and
 * gives each kind of window its design client size, centered on a screen's working area.
 */
using System.Drawing;

namespace PelsaTra.VirtualPrinter.Installer;

internal static class WindowSizing {
    internal enum Kind {
        Installer
    }

    /// <summary>
    /// The installer's client size in logical units, large enough for the Welcome page with its
    /// diagram.
    /// </summary>
    private static readonly Size InstallerClientSize = new(1000, 760);

    /// <summary>
    /// Sets the scaled design client size, shrunk to the working area when resizable, and places
    /// the window at the center of that working area.
    /// </summary>
    public static void ApplyClientSizeAndCenter(Form form, Kind kind, Screen screen, bool resizable) {
        var design = kind switch {
            Kind.Installer => InstallerClientSize,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };
        var area = screen.WorkingArea;
        var clientSize = new Size(ScaleX(form, design.Width), ScaleY(form, design.Height));
        if (resizable) {
            // The frame around the client area must fit on the screen too.
            var frame = form.Size - form.ClientSize;
            clientSize = new Size(
                Math.Min(clientSize.Width, area.Width - frame.Width),
                Math.Min(clientSize.Height, area.Height - frame.Height));
        }

        form.ClientSize = clientSize;
        form.Location = new Point(
            area.Left + (area.Width - form.Width) / 2,
            area.Top + (area.Height - form.Height) / 2);
    }

    public static int ScaleX(Control control, int value) {
        using var graphics = control.CreateGraphics();
        return Scale(value, graphics.DpiX);
    }

    public static int ScaleY(Control control, int value) {
        using var graphics = control.CreateGraphics();
        return Scale(value, graphics.DpiY);
    }

    /// <summary>
    /// Scales left and right by the horizontal DPI, top and bottom by the vertical DPI.
    /// </summary>
    public static Padding ScalePadding(Control control, int left, int top, int right, int bottom) {
        using var graphics = control.CreateGraphics();
        return new Padding(
            Scale(left, graphics.DpiX),
            Scale(top, graphics.DpiY),
            Scale(right, graphics.DpiX),
            Scale(bottom, graphics.DpiY));
    }

    private static int Scale(int value, float dpi) {
        return (int)Math.Round(value * dpi / 96f);
    }
}
