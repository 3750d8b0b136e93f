/*
 * Starts the desktop app: it loads the XAML resources, adds a converter that colours each
 * product's presence dot, and once the framework is ready it opens the main window bound to a
 * fresh MainViewModel.
 */
using Achilles.Desktop.ViewModels;
using Achilles.Desktop.Views;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace Achilles.Desktop;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // A found product's dot is lit; a missing one's is dim.
        Resources["PresenceBrush"] = new FuncValueConverter<bool, IBrush>(
            present => present ? Brushes.MediumSeaGreen : new SolidColorBrush(Color.Parse("#33FFFFFF")));
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // A main window is set only under a classic desktop lifetime; under any other lifetime no
        // window is opened here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow { DataContext = new MainViewModel() };
        base.OnFrameworkInitializationCompleted();
    }
}
