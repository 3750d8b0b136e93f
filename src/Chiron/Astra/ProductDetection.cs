using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Chiron.Astra;

/// <summary>Surveys this machine for the other products of the suite.</summary>
public static class ProductDetection
{
    /// <summary>The loopback TCP port on which Astra shares an adapter.</summary>
    public const int AstraSharePort = 47631;

    /// <summary>
    /// Survey compares against these names exactly, case included.
    /// </summary>
    private static readonly string[] Suite = ["Achilles", "Chiron", "Astra"];

    /// <summary>Each product of the suite but <paramref name="self"/>; one is installed when
    /// its folder stands in the per-user local application data folder.</summary>
    public static IEnumerable<ProductPresence> Survey(string self)
    {
        string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create);
        // ToList makes the folder checks happen once, at call time, not on each enumeration.
        return Suite.Where(name => name != self).Select(name =>
        {
            string folder = Path.Combine(root, name);
            return Directory.Exists(folder)
                ? new ProductPresence(name, $"Installed at {folder}", true)
                : new ProductPresence(name, "Not found on this machine.", false);
        }).ToList();
    }

    /// <summary>Astra's adapter share on this machine, or null when nothing accepts on its port.</summary>
    public static IPEndPoint? LocalAstra()
    {
        var endpoint = new IPEndPoint(IPAddress.Loopback, AstraSharePort);
        // Disposing the client drops a connect that is still pending after the timeout.
        using var client = new TcpClient();
        try
        {
            // False after 300 ms means no answer. A refused connection faults the task, and Wait
            // rethrows that as AggregateException.
            return client.ConnectAsync(endpoint).Wait(TimeSpan.FromMilliseconds(300)) ? endpoint : null;
        }
        catch (AggregateException)
        {
            return null;
        }
    }
}
