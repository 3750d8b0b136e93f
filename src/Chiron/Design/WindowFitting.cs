using System;
using Avalonia;
using Avalonia.Controls;

namespace Chiron.Design;

/// <summary>Keeps a window no larger than, and wholly inside, the working area of its screen.</summary>
public static class WindowFitting
{
    public static void FitToWorkingArea(Window window)
    {
        var screen = window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;
        if (screen is null) return;

        // Screens give pixels; the window's sizes are in device-independent units.
        double scaling = screen.Scaling;
        PixelRect area = screen.WorkingArea;
        // A working area 3840 pixels wide at scaling 2 allows 1920 units.
        double maxWidth = area.Width / scaling, maxHeight = area.Height / scaling;

        // The minimums shrink first, since a MinWidth above the new Width would keep the window
        // wider than the area.
        window.MinWidth = Math.Min(window.MinWidth, maxWidth);
        window.MinHeight = Math.Min(window.MinHeight, maxHeight);
        window.Width = Math.Min(window.Width, maxWidth);
        window.Height = Math.Min(window.Height, maxHeight);

        // A band wider than the area pins its left edge to area.X. Otherwise it slides back: area
        // 0–1920, width 800, X 1500 gives 1120.
        window.Position = Inside(area, window.Position,
            (int)(window.Width * scaling), (int)(window.Height * scaling));
    }

    /// <summary>The position nearest to <paramref name="position"/> at which a
    /// <paramref name="width"/> × <paramref name="height"/> pixel band lies inside <paramref name="area"/>.</summary>
    internal static PixelPoint Inside(PixelRect area, PixelPoint position, int width, int height) => new(
        Math.Max(area.X, Math.Min(position.X, area.Right - width)),
        Math.Max(area.Y, Math.Min(position.Y, area.Bottom - height)));
}
