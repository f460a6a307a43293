/*
 * Tools by name: Register returns a handle whose disposal unregisters; InvokeAsync runs the
 * handler registered under that name.
 */
using System.Text.Json;

namespace GarreLor.App.Shared.Services.Assistant;

public interface IAssistantToolRegistry
{
    IReadOnlyCollection<string> RegisteredToolNames { get; }
    IDisposable Register(string toolName, Func<JsonElement, Task<AssistantToolResult>> handler);
    Task<AssistantToolResult> InvokeAsync(string toolName, JsonElement args);
}
