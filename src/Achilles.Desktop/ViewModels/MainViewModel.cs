/*
 * Backs a desktop chat window. MainViewModel loads the agent configuration, restores the last
 * chosen model, surveys the machine for related products, and seeds the conversation with a
 * greeting. Sending a message appends it to Messages, rebuilds the whole transcript as ChatMessage
 * history, and passes that history to the agent service together with a text summary of the
 * detected products. MessageViewModel turns a role and its content into display properties, and
 * DetectedProduct carries one survey row. Changing the model or saving a key persists the config
 * and recomputes whether the key field is shown.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Layout;
using Avalonia.Media;
using Chiron.Agent;
using Chiron.Astra;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Achilles.Desktop.ViewModels;

/// <summary>A rendered chat message.</summary>
public sealed class MessageViewModel
{
    public MessageViewModel(string role, string content)
    {
        Content = content;
        // Only the exact role "user" marks a user message; any other role renders as the
        // assistant.
        IsUser = role == "user";
    }

    public string Content { get; }
    public bool IsUser { get; }
    public string Speaker => IsUser ? "YOU" : "ACHILLES";
    public HorizontalAlignment Align => IsUser ? HorizontalAlignment.Right : HorizontalAlignment.Left;

    /// <summary>Bubble fill, per role.</summary>
    public IBrush Bubble => new SolidColorBrush(Color.Parse(IsUser ? "#18FFFFFF" : "#0BFFFFFF"));
}

/// <summary>One environment product Achilles found — or failed to find.</summary>
public sealed record DetectedProduct(string Name, string Detail, bool Present);

/// <summary>
/// The operator-chat surface: model selection, key management, environment
/// awareness, and the chat itself.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private readonly AgentConfig _config;
    private readonly AgentService _service;

    public ObservableCollection<MessageViewModel> Messages { get; } = new();
    public ObservableCollection<AgentModel> Models { get; } = new(AgentCatalog.Models);
    public ObservableCollection<DetectedProduct> Detected { get; } = new();

    [ObservableProperty] private AgentModel _selectedModel;
    [ObservableProperty] private string _input = "";
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _apiKeyInput = "";
    [ObservableProperty] private bool _showKeyField;
    [ObservableProperty] private string _environmentSummary = "Looking around…";

    public MainViewModel()
    {
        _config = AgentConfig.Load();
        _service = new AgentService(_config);

        // Remember the operator's last model choice across launches.
        _selectedModel =
            AgentCatalog.Models.FirstOrDefault(m => m.Id == _config.SelectedModelId)
            ?? AgentCatalog.Default;

        // Assigning the backing field directly skips the generated setter, so
        // OnSelectedModelChanged does not fire and the config is not re-saved at startup. This
        // call must come after the model is chosen because it reads SelectedModel.
        UpdateKeyState();
        DetectEnvironment();

        Messages.Add(new MessageViewModel("assistant",
            "I'm Achilles — a heavy-duty diesel diagnostic operator. Ask me about fault "
            + "codes, aftertreatment and DEF behaviour, regen strategy, or how to approach "
            + "a repair.\n\nPick a model above. Local mode works with no key."));
    }

    /// <summary>
    /// The key field shows only when the model needs a key and none is stored for its provider. A
    /// model with NeedsKey false hides the field whatever keys are saved.
    /// </summary>
    private void UpdateKeyState()
        => ShowKeyField = SelectedModel.NeedsKey && !_config.HasKey(SelectedModel.Provider);

    /// <summary>Refresh the "who else is on this machine" survey.</summary>
    [RelayCommand]
    private void DetectEnvironment()
    {
        Detected.Clear();
        foreach (ProductPresence p in ProductDetection.Survey("Achilles"))
            Detected.Add(new DetectedProduct(p.Name, p.Detail, p.Present));

        // Chiron comes from the survey rows and must also be marked Present. Astra counts as found
        // whenever LocalAstra returns non-null.
        bool chiron = Detected.Any(d => d.Name == "Chiron" && d.Present);
        bool astra = ProductDetection.LocalAstra() is not null;
        EnvironmentSummary = (chiron, astra) switch
        {
            (true,  true)  => "Chiron and Astra detected on this machine.",
            (true,  false) => "Chiron detected. Start Astra to share an adapter.",
            (false, true)  => "Astra is sharing an adapter on this machine.",
            _              => "Running standalone — no Chiron or Astra detected.",
        };
    }

    [RelayCommand]
    private void SaveKey()
    {
        // Blank input leaves the stored key untouched. Otherwise the key is saved under the
        // current model's provider.
        if (string.IsNullOrWhiteSpace(ApiKeyInput)) return;
        _config.SetKey(SelectedModel.Provider, ApiKeyInput);
        _config.Save();
        ApiKeyInput = "";
        UpdateKeyState();
    }

    [RelayCommand]
    private async Task Send()
    {
        string text = Input.Trim();
        // The IsBusy check blocks a second send while a reply is still pending.
        if (text.Length == 0 || IsBusy) return;

        Input = "";
        Messages.Add(new MessageViewModel("user", text));

        // This is built after the Add, so it includes the new message and the greeting, which is
        // sent as an assistant turn.
        var history = Messages
            .Select(m => new ChatMessage(m.IsUser ? "user" : "assistant", m.Content))
            .ToList();

        // Gives one "Name: Detail" line per survey row, including products that were not found.
        string context = string.Join("\n",
            Detected.Select(d => $"{d.Name}: {d.Detail}"));

        IsBusy = true;
        try
        {
            string reply = await _service.AskAsync(SelectedModel, context, history);
            Messages.Add(new MessageViewModel("assistant", reply));
        }
        finally
        {
            // This runs even if AskAsync throws. The exception still propagates, and no reply is
            // added.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void NewConversation()
    {
        // Clearing the messages means the next history starts from the fresh prompt only.
        Messages.Clear();
        Messages.Add(new MessageViewModel("assistant",
            "New conversation. What are you working on?"));
    }

    /// <summary>
    /// The toolkit calls this when SelectedModel is set through its property, so each change is
    /// persisted immediately.
    /// </summary>
    partial void OnSelectedModelChanged(AgentModel value)
    {
        _config.SelectedModelId = value.Id;
        _config.Save();
        UpdateKeyState();
    }
}
