using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Services.Assistant;

/// <summary>
/// The .NET side the assistant script calls back into: tool calls go to the
/// <see cref="IAssistantToolRegistry"/>, and a failed conversation is raised as
/// <see cref="ConversationFailed"/> for the widget to show its retry state.
/// </summary>
public sealed class AssistantInterop(
    IAssistantToolRegistry registry,
    IClientTelemetry telemetry,
    ILogger logger)
{
    /// <summary>Raised with the failure kind reported by the script.</summary>
    public event Action<string>? ConversationFailed;

    [JSInvokable]
    public async Task<AssistantToolResult> InvokeToolAsync(string toolName, JsonElement args)
    {
        await telemetry.AddBreadcrumbAsync("assistant", $"tool {toolName}");
        try
        {
            return await registry.InvokeAsync(toolName, args);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Assistant tool {Tool} failed.", toolName);
            return new AssistantToolResult(false, $"The tool '{toolName}' failed.");
        }
    }

    [JSInvokable]
    public Task OnConversationFailed(string kind)
    {
        logger.LogInformation("Assistant conversation failed kind={Kind}.", kind);
        ConversationFailed?.Invoke(kind);
        return Task.CompletedTask;
    }
}
