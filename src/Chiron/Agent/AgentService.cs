/*
 * Sends one chat turn to a model. It checks for a needed key, builds the system prompt with
 * optional machine context, and posts that prompt and the history to the provider's
 * chat-completions URL. It then returns the first choice's text. A missing key, an error status,
 * or a network failure or timeout comes back as readable reply text rather than an exception, so
 * the caller can show it as a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Chiron.Agent;

/// <summary>Asks a model through an OpenAI-compatible chat-completions endpoint.</summary>
public sealed class AgentService(AgentConfig config)
{
    private const string SystemPrompt =
        "You are Achilles, an operator for heavy-duty diesel diagnostics. You help technicians read "
        + "fault codes, reason about aftertreatment, DEF and regeneration, and plan repairs step by "
        + "step. Be practical and safety-minded, and say what to check before what to replace.";

    /// <summary>
    /// One client is shared by all calls; a request that runs past two minutes throws
    /// TaskCanceledException, which is caught below.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(2) };

    public async Task<string> AskAsync(AgentModel model, string context, IReadOnlyList<ChatMessage> history)
    {
        if (model.NeedsKey && !config.HasKey(model.Provider))
            return $"{model.DisplayName} needs an API key. Paste your {model.Provider} key in the sidebar and press Save key.";

        // Machine context, such as the lines saying which suite products were found, goes after
        // the prompt under an "On this machine:" heading; blank context leaves the prompt as it
        // is.
        string system = string.IsNullOrWhiteSpace(context) ? SystemPrompt : $"{SystemPrompt}\n\nOn this machine:\n{context}";
        // The system turn is placed before the history so the model sees it first; each message is
        // cut down to the role and content fields the API takes.
        var body = new
        {
            model = model.Id,
            messages = history.Prepend(new ChatMessage("system", system))
                .Select(m => new { role = m.Role, content = m.Content }),
        };

        // Trimming a trailing slash means a base URL works whether or not it was saved with one: a
        // base ending in /v1/ still gives .../v1/chat/completions.
        string url = config.BaseUrl(model.Provider).TrimEnd('/') + "/chat/completions";
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(body) };
        if (model.NeedsKey)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", config.Keys[model.Provider]);

        try
        {
            using var response = await Http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                return $"{model.DisplayName} answered with an error: {(int)response.StatusCode} {response.ReasonPhrase}.";

            using var reply = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            // Reads choices[0].message.content; a null content becomes an empty string.
            return reply.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            // The message names the URL that was tried, which reflects any saved base-URL
            // override.
            return $"I couldn't reach {model.DisplayName} at {url}: {e.Message}";
        }
    }
}
