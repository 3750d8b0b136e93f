// Stand-in for the model servers Achilles talks to: the local model server (Ollama's
// OpenAI-compatible API) and the cloud provider (OpenAI), neither of which can be had here.
// It answers POST /v1/chat/completions on 127.0.0.1 in the same format, with a reply built
// from the request: the model, the message count, the system message's context lines, and
// the last question. Run: dotnet run stubs/model-server.cs -- 8088
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"model-server stand-in on http://127.0.0.1:{port}/v1");

while (true)
{
    var context = listener.GetContext();
    var response = context.Response;
    if (context.Request.HttpMethod != "POST" || context.Request.Url?.AbsolutePath != "/v1/chat/completions")
    {
        response.StatusCode = 404;
        response.Close();
        continue;
    }

    using var reader = new StreamReader(context.Request.InputStream);
    var request = JsonNode.Parse(reader.ReadToEnd())!;
    var messages = request["messages"]!.AsArray();
    string system = messages.FirstOrDefault(m => (string?)m!["role"] == "system")?["content"]?.GetValue<string>() ?? "";
    string[] parts = system.Split("On this machine:\n");
    int contextLines = parts.Length > 1 ? parts[1].Split('\n', StringSplitOptions.RemoveEmptyEntries).Length : 0;
    string question = messages.LastOrDefault(m => (string?)m!["role"] == "user")?["content"]?.GetValue<string>() ?? "";
    // Any key, or none, gets a reply here, unlike OpenAI, which answers 401.
    string key = context.Request.Headers["Authorization"] is null ? "no key" : "a key";

    string reply = $"[stand-in {request["model"]}, {key}] {messages.Count} messages, {contextLines} context lines. You asked: \"{question}\"";
    Console.WriteLine(reply);
    var body = new JsonObject
    {
        ["model"] = request["model"]?.DeepClone(),
        ["choices"] = new JsonArray(new JsonObject
        {
            ["index"] = 0,
            ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply },
            ["finish_reason"] = "stop",
        }),
    };
    byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
    response.ContentType = "application/json";
    response.OutputStream.Write(bytes);
    response.Close();
}
