/*
 * UI tests on a headless Avalonia session. The main window shows the greeting and the standalone
 * summary, and its New conversation button replaces the greeting. FitToWorkingArea shrinks an
 * oversized window and moves it into the screen's working area.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Achilles.Desktop;
using Achilles.Desktop.ViewModels;
using Achilles.Desktop.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using Chiron.Design;
using Xunit;

namespace Achilles.Tests;

public class StartTests
{
    /// <summary>
    /// One headless session serves the whole class, started with App as the application type; each
    /// test body runs on its dispatcher through Dispatch.
    /// </summary>
    private static readonly HeadlessUnitTestSession Session = HeadlessUnitTestSession.StartNew(typeof(App));

    private static string[] Texts(Window window)
    {
        // Layout runs first so the visual tree holds the templated TextBlocks before it is walked.
        window.UpdateLayout();
        return window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "").ToArray();
    }

    [Fact]
    public Task MainWindowOpensWithGreetingAndNewConversationClearsIt() => Session.Dispatch(() =>
    {
        DataHome.Fresh();
        var window = new MainWindow { DataContext = new MainViewModel() };
        window.Show();

        Assert.Contains(Texts(window), t => t.StartsWith("I'm Achilles"));
        Assert.Contains("Running standalone — no Chiron or Astra detected.", Texts(window));

        // Finds the button by the text inside it; Single fails the test if no button or more than
        // one matches.
        var newConversation = window.GetVisualDescendants().OfType<Button>()
            .Single(b => b.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "New conversation"));
        newConversation.Command!.Execute(null);

        string[] texts = Texts(window);
        Assert.Contains("New conversation. What are you working on?", texts);
        Assert.DoesNotContain(texts, t => t.StartsWith("I'm Achilles"));
        window.Close();
    }, CancellationToken.None);

    [Fact]
    public Task FitToWorkingAreaKeepsAnOversizedWindowInsideTheScreen() => Session.Dispatch(() =>
    {
        // Width, height and both minimums are chosen to exceed the working area, so all four get
        // capped and the position is pulled back inside.
        var window = new Window { Width = 3000, Height = 2000, MinWidth = 2500, MinHeight = 1500 };
        window.Show();
        window.Position = new PixelPoint(400, 300);

        WindowFitting.FitToWorkingArea(window);

        PixelRect area = window.Screens.Primary!.WorkingArea;
        Assert.True(window.Width <= area.Width && window.Height <= area.Height);
        Assert.True(window.MinWidth <= area.Width && window.MinHeight <= area.Height);
        Assert.True(area.Contains(new PixelRect(window.Position, new PixelSize((int)window.Width, (int)window.Height))));
        window.Close();
    }, CancellationToken.None);
}
