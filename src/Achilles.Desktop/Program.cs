/*
 * Entry point: configures App with the detected platform backend and runs it under the classic
 * desktop lifetime.
 */
using System;
using Avalonia;

namespace Achilles.Desktop;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
        => AppBuilder.Configure<App>().UsePlatformDetect().StartWithClassicDesktopLifetime(args);
}
