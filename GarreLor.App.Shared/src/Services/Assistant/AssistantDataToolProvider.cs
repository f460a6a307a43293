using System.Text.Json;
using GarreLor.Shared.Assistant;

namespace GarreLor.App.Shared.Services.Assistant;

/// <summary>
/// Signed-in only: <c>get_my_data</c> answers with the signed-in user's own profile and author
/// record. It never takes a user id from the assistant.
/// </summary>
public sealed class AssistantDataToolProvider(
    IGarreLorApiClient api,
    IAuthState authState,
    IAssistantToolRegistry registry)
{
    /// <summary>Registers the tool; disposing the returned handle unregisters it.</summary>
    public IDisposable Register() => registry.Register(AssistantToolNames.GetMyData, GetMyDataAsync);

    internal async Task<AssistantToolResult> GetMyDataAsync(JsonElement args)
    {
        var user = authState.CurrentUser;
        if (!authState.IsLoggedIn || user is null)
        {
            return new AssistantToolResult(false, "Not signed in.");
        }

        var author = string.IsNullOrEmpty(user.Sub) ? null : await api.GetAuthorByUserIdAsync(user.Sub);
        return new AssistantToolResult(true, "Your account data.", new { profile = user with { AccessToken = null }, author });
    }
}
