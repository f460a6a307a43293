/*
 * Outcome of an assistant tool call, with optional extra data.
 */
namespace GarreLor.App.Shared.Services.Assistant;

public sealed record AssistantToolResult(bool Success, string Message, object? Data = null);
