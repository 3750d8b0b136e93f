using Avalonia.Controls;

namespace Chiron.Design;

/// <summary>Keeps a window's title strip on screen, so it can always be grabbed.</summary>
public static class WindowChrome
{
    public static void KeepChromeReachable(Window window)
    {
        window.PositionChanged += (_, e) =>
        {
            var screen = window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;
            if (screen is null) return;

            // The title strip: the top band of the window, ExtendClientAreaTitleBarHeightHint high.
            double scaling = screen.Scaling;
            // Bounds are in device-independent units and positions in pixels: 800 units wide at
            // scaling 1.5 is 1200 pixels.
            var inside = WindowFitting.Inside(screen.WorkingArea, e.Point,
                (int)(window.Bounds.Width * scaling),
                (int)(window.ExtendClientAreaTitleBarHeightHint * scaling));
            // Setting Position raises PositionChanged again; the clamped point then equals itself,
            // so this stops after one pass.
            if (inside != e.Point) window.Position = inside;
        };
    }
}
