using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Chiron.Agent;

/// <summary>
/// The operator's settings, kept on this device in Achilles/agent.json under the
/// per-user local application data folder: the chosen model, API keys by provider,
/// and base URLs by provider that override the catalogue's.
/// </summary>
public sealed class AgentConfig
{
    public string? SelectedModelId { get; set; }
    public Dictionary<string, string> Keys { get; set; } = new();
    public Dictionary<string, string> BaseUrls { get; set; } = new();

    /// <summary>
    /// The Create option makes the data folder if it is missing, but not the Achilles subfolder.
    /// </summary>
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create),
        "Achilles", "agent.json");

    /// <summary>
    /// A file holding JSON null gives a fresh config; malformed JSON throws JsonException.
    /// </summary>
    public static AgentConfig Load() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<AgentConfig>(File.ReadAllText(FilePath)) ?? new AgentConfig()
        : new AgentConfig();

    public void Save()
    {
        string path = FilePath;
        // The Achilles subfolder may not exist on first save.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }

    public bool HasKey(string provider) => Keys.ContainsKey(provider);

    /// <summary>
    /// Trimming here means a pasted key with spaces or a newline still sends a clean Bearer header.
    /// </summary>
    public void SetKey(string provider, string key) => Keys[provider] = key.Trim();

    /// <summary>
    /// An override wins. Without one, a provider missing from the catalogue throws
    /// KeyNotFoundException.
    /// </summary>
    public string BaseUrl(string provider)
        => BaseUrls.GetValueOrDefault(provider) ?? AgentCatalog.BaseUrls[provider];
}
