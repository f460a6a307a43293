using System.Text.Json;
using Microsoft.AspNetCore.Components;
using GarreLor.Shared.Assistant;

namespace GarreLor.App.Shared.Services.Assistant;

/// <summary>
/// Tools available to every visitor: <c>navigate</c> opens an in-app path. Staff areas are left to
/// <c>open_admin_tool</c>, which checks roles, so they are refused here for non-staff.
/// </summary>
public sealed class AssistantGlobalTools(
    NavigationManager navigation,
    IAuthState authState,
    IAssistantToolRegistry registry)
{
    private static readonly string[] StaffAreas = ["/admin", "/management", "/moderation", "/developer"];

    /// <summary>Registers the tools; disposing the returned handle unregisters them.</summary>
    public IDisposable Register() => registry.Register(AssistantToolNames.Navigate, NavigateAsync);

    internal Task<AssistantToolResult> NavigateAsync(JsonElement args)
    {
        string? path = args.ValueKind == JsonValueKind.Object
            && args.TryGetProperty("path", out var p) && p.ValueKind == JsonValueKind.String
            ? p.GetString()
            : null;

        // Only app-relative paths: "//host" and absolute URLs would leave the app.
        if (string.IsNullOrWhiteSpace(path) || !path.StartsWith('/') || path.StartsWith("//", StringComparison.Ordinal))
        {
            return Task.FromResult(new AssistantToolResult(false, "A path inside the app, starting with '/', is required."));
        }

        if (!authState.IsStaff && StaffAreas.Any(a => path.Equals(a, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(a + "/", StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(new AssistantToolResult(false, "That page is not available."));
        }

        navigation.NavigateTo(path);
        return Task.FromResult(new AssistantToolResult(true, $"Opened {path}."));
    }
}
