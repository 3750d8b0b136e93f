using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The tests point the per-user data folder at a temp folder through the environment: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Achilles.Tests;

internal static class DataHome
{
    /// <summary>A fresh, empty local application data folder (XDG_DATA_HOME), never the real home.</summary>
    public static string Fresh()
    {
        // A new folder per call, so no test sees another's agent.json.
        string dir = Path.Combine(Path.GetTempPath(), "achilles-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so every read and write
        // lands in this folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        return dir;
    }

    /// <summary>A loopback port on which nothing listens.</summary>
    public static int ClosedPort()
    {
        // Port 0 lets the system pick a free port. After Stop nothing listens on it, though
        // another process could take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
