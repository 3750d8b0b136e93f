namespace Chiron.Agent;

/// <summary>A model Achilles can talk to. <see cref="Id"/> is the name the provider's API uses.</summary>
public sealed record AgentModel(string Id, string DisplayName, string Provider, bool NeedsKey)
{
    /// <summary>
    /// Lists and combo boxes show the display name rather than the record's generated text.
    /// </summary>
    public override string ToString() => DisplayName;
}
