/*
 * Maps assistant tool names to async handlers and dispatches calls to them. Register adds a name
 * and returns a token whose Dispose removes it again, so a name can be registered again only after
 * its token is disposed. InvokeAsync looks the name up. A null or unregistered name yields a
 * failed result carrying UnknownToolMessage, not an exception.
 */
using System.Text.Json;

namespace GarreLor.App.Shared.Services.Assistant;

public sealed class AssistantToolRegistry : IAssistantToolRegistry
{
    /// <summary>
    /// Names match case-sensitively, so "Search" and "search" are separate tools. _order keeps
    /// registration order for RegisteredToolNames, and a re-registered name moves to the end.
    /// </summary>
    private readonly Dictionary<string, Func<JsonElement, Task<AssistantToolResult>>> _handlers = new(StringComparer.Ordinal);
    private readonly List<string> _order = new();

    /// <summary>Wire contract: unknown tool name → { success = false, message = "not available on this page" }.</summary>
    internal const string UnknownToolMessage = "not available on this page";

    public IReadOnlyCollection<string> RegisteredToolNames => _order.AsReadOnly();

    public IDisposable Register(string toolName, Func<JsonElement, Task<AssistantToolResult>> handler)
    {
        if (string.IsNullOrWhiteSpace(toolName))
            throw new ArgumentException("Tool name must be non-empty.", nameof(toolName));
        ArgumentNullException.ThrowIfNull(handler);

        if (_handlers.ContainsKey(toolName))
            throw new InvalidOperationException(
                $"Assistant tool '{toolName}' is already registered. Dispose the existing registration before re-registering.");

        _handlers[toolName] = handler;
        _order.Add(toolName);
        return new Registration(this, toolName);
    }

    public Task<AssistantToolResult> InvokeAsync(string toolName, JsonElement args) =>
        toolName is not null && _handlers.TryGetValue(toolName, out var handler)
            ? handler(args)
            : Task.FromResult(new AssistantToolResult(false, UnknownToolMessage));

    /// <summary>
    /// Only drops the name from _order when it was still in _handlers.
    /// </summary>
    private void Unregister(string toolName)
    {
        if (_handlers.Remove(toolName))
            _order.Remove(toolName);
    }

    private sealed class Registration : IDisposable
    {
        private AssistantToolRegistry? _owner;
        private readonly string _toolName;

        public Registration(AssistantToolRegistry owner, string toolName)
        {
            _owner = owner;
            _toolName = toolName;
        }

        /// <summary>
        /// Clearing _owner first makes a second Dispose a no-op, so it cannot unregister a later
        /// registration of the same name.
        /// </summary>
        public void Dispose()
        {
            var owner = _owner;
            if (owner is null)
                return;
            _owner = null;
            owner.Unregister(_toolName);
        }
    }
}
