namespace Chiron.Agent;

/// <summary>One turn of a conversation: <c>user</c>, <c>assistant</c> or <c>system</c>.</summary>
public sealed record ChatMessage(string Role, string Content);
