/*
 * A fixed catalogue of chat models, with the default base URL of each provider's OpenAI-compatible
 * API, which AgentConfig.BaseUrl falls back to when no override is saved.
 */
using System.Collections.Generic;

namespace Chiron.Agent;

/// <summary>The models on offer, and where each provider serves its OpenAI-compatible API.</summary>
public static class AgentCatalog
{
    public const string Local = "Local";
    public const string OpenAI = "OpenAI";

    /// <summary>
    /// Keyed by the provider constants above, so every Provider used in Models needs an entry here,
    /// or the fallback lookup throws.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> BaseUrls = new Dictionary<string, string>
    {
        [Local] = "http://localhost:11434/v1",
        [OpenAI] = "https://api.openai.com/v1",
    };

    /// <summary>
    /// The local model needs no key, so it works without any setup.
    /// </summary>
    public static readonly AgentModel Default = new("llama3.2", "Local · Llama 3.2 (Ollama)", Local, false);

    public static readonly IReadOnlyList<AgentModel> Models =
    [
        Default,
        new("gpt-4o-mini", "OpenAI · GPT-4o mini", OpenAI, true),
        new("gpt-4o", "OpenAI · GPT-4o", OpenAI, true),
    ];
}
