namespace Chiron.Astra;

/// <summary>Whether a product of the suite is on this machine, and where.</summary>
public sealed record ProductPresence(string Name, string Detail, bool Present);
