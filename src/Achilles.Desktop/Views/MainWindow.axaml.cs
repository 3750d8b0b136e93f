/*
 * Loads the main window from its markup and, once opened, hands it to two helper calls in order.
 */
using System;
using Avalonia.Controls;
using Chiron.Design;

namespace Achilles.Desktop.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // These calls follow base.OnOpened, so they receive a window that has already opened.
        WindowFitting.FitToWorkingArea(this);
        WindowChrome.KeepChromeReachable(this);
    }
}
