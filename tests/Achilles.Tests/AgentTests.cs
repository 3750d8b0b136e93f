/*
 * Tests the agent features of the view model against a fresh data folder. They check that the
 * chosen model and saved keys carry over to a new MainViewModel, and that Send reaches a fake
 * chat-completions server. They also check that a missing key or an unreachable server is reported
 * as a reply.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Achilles.Desktop.ViewModels;
using Chiron.Agent;
using Xunit;

namespace Achilles.Tests;

public class AgentTests
{
    /// <summary>
    /// Saves a config to the fresh data folder whose base URLs send both providers to the given
    /// address.
    /// </summary>
    private static void PointProvidersAt(string baseUrl) => new AgentConfig
    {
        BaseUrls = { [AgentCatalog.Local] = baseUrl, [AgentCatalog.OpenAI] = baseUrl },
    }.Save();

    [Fact]
    public void ChosenModelIsBackAtNextLaunch()
    {
        DataHome.Fresh();
        var vm = new MainViewModel();
        Assert.Equal(AgentCatalog.Default, vm.SelectedModel);

        // The new view model below must start on Models[2], so this assignment has to have saved
        // the choice.
        vm.SelectedModel = vm.Models[2];

        Assert.Equal(vm.Models[2], new MainViewModel().SelectedModel);
    }

    [Fact]
    public void SavedKeyHidesTheKeyFieldForEveryModelOfItsProvider()
    {
        DataHome.Fresh();
        var vm = new MainViewModel { SelectedModel = AgentCatalog.Models[1] };
        Assert.True(vm.ShowKeyField);

        // A blank key must leave the field shown; a real key hides the field and clears the input.
        vm.ApiKeyInput = "   ";
        vm.SaveKeyCommand.Execute(null);
        Assert.True(vm.ShowKeyField);

        vm.ApiKeyInput = "sk-test";
        vm.SaveKeyCommand.Execute(null);
        Assert.False(vm.ShowKeyField);
        Assert.Equal("", vm.ApiKeyInput);

        // The key belongs to the provider, so the other OpenAI model and a brand-new view model
        // also hide the field.
        vm.SelectedModel = AgentCatalog.Models[2];
        Assert.False(vm.ShowKeyField);
        Assert.False(new MainViewModel().ShowKeyField);
    }

    [Fact]
    public async Task SendToTheLocalModelAppendsTheServersReply()
    {
        DataHome.Fresh();
        // ClosedPort gives a port that is free at that moment, and this test's fake server then
        // takes it.
        int port = DataHome.ClosedPort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        PointProvidersAt($"http://127.0.0.1:{port}/v1");

        JsonNode? request = null;
        // Serves exactly one request: it keeps the parsed body for the assertions and answers with
        // a minimal choices array naming the model and the message count.
        var serve = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream);
            request = JsonNode.Parse(await reader.ReadToEndAsync())!;
            string reply = $"{request["model"]} heard {request["messages"]!.AsArray().Count} messages";
            byte[] body = Encoding.UTF8.GetBytes(new JsonObject
            {
                ["choices"] = new JsonArray(new JsonObject { ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply } }),
            }.ToJsonString());
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        var vm = new MainViewModel { Input = "P20EE: SCR NOx efficiency low" };
        await vm.SendCommand.ExecuteAsync(null);
        await serve;

        // The count is 3: the system turn, the greeting and the question; llama3.2 is the default
        // model's id.
        Assert.Equal("llama3.2 heard 3 messages", vm.Messages.Last().Content);
        Assert.False(vm.IsBusy);
        var messages = request!["messages"]!.AsArray();
        Assert.Equal(new[] { "system", "assistant", "user" }, messages.Select(m => (string)m!["role"]!));
        // With an empty data folder neither product's folder exists, so the machine context lists
        // both as not found.
        Assert.Contains("Chiron: Not found on this machine.\nAstra: Not found on this machine.", (string)messages[0]!["content"]!);
        Assert.StartsWith("I'm Achilles", (string)messages[1]!["content"]!);
        Assert.Equal("P20EE: SCR NOx efficiency low", (string)messages[2]!["content"]!);
    }

    [Fact]
    public async Task SendWithoutKeyOrServerOrInputAnswersWithoutThrowing()
    {
        DataHome.Fresh();
        // Nothing listens on this port, so sends to the local model fail to connect.
        PointProvidersAt($"http://127.0.0.1:{DataHome.ClosedPort()}/v1");
        var vm = new MainViewModel();

        // With no input, the conversation stays at its single starting message.
        await vm.SendCommand.ExecuteAsync(null);
        Assert.Single(vm.Messages);

        vm.Input = "Is the DPF loaded?";
        await vm.SendCommand.ExecuteAsync(null);
        Assert.StartsWith("I couldn't reach", vm.Messages.Last().Content);

        // Models[1] needs an OpenAI key that the fresh folder lacks, so the reply is the key
        // notice, returned before any request is made.
        vm.SelectedModel = AgentCatalog.Models[1];
        vm.Input = "And now?";
        await vm.SendCommand.ExecuteAsync(null);
        Assert.Contains("needs an API key", vm.Messages.Last().Content);
        Assert.False(vm.IsBusy);
    }
}
