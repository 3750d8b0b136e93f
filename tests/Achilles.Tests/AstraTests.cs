/*
 * Tests product detection through MainViewModel. An empty data folder lists Chiron and Astra as
 * absent and gives the standalone summary, and a rescan picks up a Chiron folder made after
 * start-up.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Achilles.Desktop.ViewModels;
using Chiron.Astra;
using Xunit;

namespace Achilles.Tests;

public class AstraTests
{
    [Fact]
    public void NothingInstalledIsStandalone()
    {
        DataHome.Fresh();
        var vm = new MainViewModel();

        Assert.Equal(new[] { "Chiron", "Astra" }, vm.Detected.Select(d => d.Name));
        Assert.DoesNotContain(vm.Detected, d => d.Present);
        Assert.Equal("Running standalone — no Chiron or Astra detected.", vm.EnvironmentSummary);
    }

    [Fact]
    public void ScanFindsChironFolderAndAstraSharing()
    {
        string home = DataHome.Fresh();
        var vm = new MainViewModel();
        Directory.CreateDirectory(Path.Combine(home, "Chiron"));
        // A listener on Astra's share port stands in for a sharing Astra while the scan runs, and
        // is stopped even if the scan throws.
        var astra = new TcpListener(IPAddress.Loopback, ProductDetection.AstraSharePort);
        astra.Start();
        try
        {
            vm.DetectEnvironmentCommand.Execute(null);
        }
        finally
        {
            astra.Stop();
        }

        Assert.True(vm.Detected.Single(d => d.Name == "Chiron").Present);
        Assert.False(vm.Detected.Single(d => d.Name == "Astra").Present);
        Assert.Equal("Chiron and Astra detected on this machine.", vm.EnvironmentSummary);
    }
}
