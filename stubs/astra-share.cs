// Stand-in for Astra, the suite's device-sharing program, which can't be had here: it listens
// on the loopback port on which Astra shares an adapter (Chiron.Astra.ProductDetection.AstraSharePort)
// and accepts connections until stopped, so Achilles sees Astra sharing one.
// Run: dotnet run stubs/astra-share.cs
using System.Net;
using System.Net.Sockets;

const int AstraSharePort = 47631;
var listener = new TcpListener(IPAddress.Loopback, AstraSharePort);
listener.Start();
Console.WriteLine($"astra-share stand-in listening on 127.0.0.1:{AstraSharePort}");
while (true)
    listener.AcceptTcpClient().Dispose();
