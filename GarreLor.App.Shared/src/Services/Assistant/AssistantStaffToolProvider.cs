using System.Text.Json;
using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Services.Assistant;

/// <summary>
/// Registers the one staff-tools executor a staffer can hand the assistant to navigate to a
/// staff page. A tool is only opened for a signed-in user holding one of its roles; the
/// staff pages' own authorization remains the real gate.
/// </summary>
public sealed class AssistantStaffToolProvider
{
    internal const string ToolModerationTickets = "moderation_tickets";
    internal const string ToolPayouts = "payouts";
    internal const string ToolDisputes = "disputes";
    internal const string ToolUsers = "users";
    internal const string ToolFeatureFlags = "feature_flags";
    internal const string ToolCampaigns = "campaigns";

    /// <summary>
    /// Role names are matched with ordinal comparison in HasAnyRole, so their casing here must
    /// match the claims exactly.
    /// </summary>
    private static readonly string[] s_moderatorRoles = ["Moderator", "Admin", "Developer"];
    private static readonly string[] s_managementRoles = ["Admin", "Developer"];
    private static readonly string[] s_developerOnlyRoles = ["Developer"];

    /// <summary>
    /// Which argument (if any) <c>open_admin_tool</c>'s <c>id</c> narrows navigation by, and
    /// how it must parse — kept next to the route templates below so a tool's list/detail
    /// shape and its id contract can never drift apart.
    /// </summary>
    private enum DetailIdKind
    {
        None,
        Int,
        Guid,
        String,
    }

    /// <summary>
    /// The assistant-navigable staff tools, keyed by the single <c>tool</c> value the
    /// executor accepts. <c>AllowedRoles</c> lists the roles that may open the tool.
    /// <c>DetailRouteFormat</c> is <c>null</c> when the tool has no detail page reachable
    /// by route.
    /// </summary>
    private sealed record StaffTool(
        string Key,
        string ListRoute,
        string? DetailRouteFormat,
        DetailIdKind IdKind,
        IReadOnlyList<string> AllowedRoles);

    /// <summary>
    /// Lookup takes the first entry with a matching Key, so keys must stay unique. UnknownTool also
    /// lists the entries in this order.
    /// </summary>
    private static readonly IReadOnlyList<StaffTool> Tools =
    [
        new StaffTool(
            Key: ToolModerationTickets,
            ListRoute: "/moderation/tickets",
            DetailRouteFormat: "/moderation/tickets/{0}",
            IdKind: DetailIdKind.Int,
            AllowedRoles: s_moderatorRoles),
        new StaffTool(
            Key: ToolPayouts,
            ListRoute: "/management/revenue-share/payouts",
            DetailRouteFormat: null,
            IdKind: DetailIdKind.None,
            AllowedRoles: s_managementRoles),
        new StaffTool(
            Key: ToolDisputes,
            ListRoute: "/management/revenue-share/disputes",
            DetailRouteFormat: "/management/revenue-share/disputes/{0}",
            IdKind: DetailIdKind.Guid,
            AllowedRoles: s_managementRoles),
        new StaffTool(
            Key: ToolUsers,
            ListRoute: "/admin/users",
            DetailRouteFormat: "/admin/users/{0}",
            IdKind: DetailIdKind.String,
            AllowedRoles: s_managementRoles),
        new StaffTool(
            Key: ToolFeatureFlags,
            ListRoute: "/developer/feature-flags",
            DetailRouteFormat: null,
            IdKind: DetailIdKind.None,
            AllowedRoles: s_developerOnlyRoles),
        new StaffTool(
            Key: ToolCampaigns,
            ListRoute: "/management/campaigns",
            DetailRouteFormat: "/management/campaigns/{0}",
            IdKind: DetailIdKind.Int,
            AllowedRoles: s_managementRoles),
    ];

    private readonly IAuthState _authState;
    private readonly NavigationManager _navigation;
    private readonly IAssistantToolRegistry _registry;

    public AssistantStaffToolProvider(
        IAuthState authState,
        NavigationManager navigation,
        IAssistantToolRegistry registry)
    {
        _authState = authState ?? throw new ArgumentNullException(nameof(authState));
        _navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
    }

    /// <summary>
    /// Registers the executor; disposing the returned handle unregisters it.
    /// </summary>
    public IDisposable Register() =>
        _registry.Register("open_admin_tool", OpenAdminToolAsync);

    internal Task<AssistantToolResult> OpenAdminToolAsync(JsonElement args)
    {
        // No "Not signed in" early-return: the role check below already fails for a
        // signed-out user.
        _ = _authState.IsLoggedIn;

        string? toolKey = GetStringArg(args, "tool");
        // Key comparison is ordinal and case-sensitive, and a missing tool argument (null) matches
        // no entry.
        StaffTool? tool = Tools.FirstOrDefault(t => t.Key == toolKey);
        if (tool is null)
        {
            return Task.FromResult(UnknownTool(toolKey));
        }

        // The role check runs before the id is parsed, so a user without the role learns nothing
        // about which ids are valid.
        if (!HasAnyRole(tool.AllowedRoles))
        {
            // Belt-and-suspenders: a staff page's own authorization is still the real wall.
            return Task.FromResult(new AssistantToolResult(
                Success: false,
                Message: "You don't have access to that tool.",
                Data: null));
        }

        // An id given as a JSON number, such as 42, becomes its raw text "42" here, so it can
        // still pass the Int check.
        string? id = GetIdArg(args, "id");
        string path = tool.ListRoute;
        // An empty-string id is treated as absent and opens the list page rather than failing.
        if (!string.IsNullOrEmpty(id))
        {
            if (tool.DetailRouteFormat is null)
            {
                return Task.FromResult(new AssistantToolResult(
                    Success: false,
                    Message: $"'{tool.Key}' doesn't support opening a specific item by id.",
                    Data: null));
            }

            if (!IsValidId(tool.IdKind, id))
            {
                return Task.FromResult(new AssistantToolResult(
                    Success: false,
                    Message: $"'{id}' is not a valid id for '{tool.Key}'.",
                    Data: null));
            }

            // The id has already been validated, but it is still escaped because free-form String
            // ids may contain '/' or '?'.
            path = string.Format(tool.DetailRouteFormat, Uri.EscapeDataString(id));
        }

        _navigation.NavigateTo(path);
        return Task.FromResult(new AssistantToolResult(
            Success: true,
            Message: $"Opened {tool.Key}.",
            Data: null));
    }

    /// <summary>
    /// Ordinal (never culture-sensitive) role comparison.
    /// </summary>
    private bool HasAnyRole(IReadOnlyList<string> allowedRoles)
    {
        IReadOnlyList<string>? roles = _authState.CurrentUser?.Roles;
        // Both conditions are checked, so stale roles on a signed-out user never grant access.
        if (!_authState.IsLoggedIn || roles is null)
        {
            return false;
        }

        // The comparer is passed explicitly so a custom list type's own equality cannot make the
        // match culture- or case-insensitive.
        return allowedRoles.Any(role => roles.Contains(role, StringComparer.Ordinal));
    }

    private AssistantToolResult UnknownTool(string? toolKey)
    {
        // Only the tools this user may open are listed, so the error never reveals which staff
        // tools exist.
        string[] available = Tools.Where(t => HasAnyRole(t.AllowedRoles)).Select(t => t.Key).ToArray();
        string availableText = available.Length > 0 ? string.Join(", ", available) : "none";

        string outcome = string.IsNullOrWhiteSpace(toolKey)
            ? $"A tool is required. Available tools for your role: {availableText}."
            : $"Unknown tool '{toolKey}'. Available tools for your role: {availableText}.";

        return new AssistantToolResult(Success: false, Message: outcome, Data: null);
    }

    /// <summary>
    /// int.TryParse accepts a leading sign and surrounding whitespace, so "-5" and " 7" pass the
    /// check.
    /// </summary>
    private static bool IsValidId(DetailIdKind kind, string id) =>
        kind switch
        {
            DetailIdKind.Int => int.TryParse(id, out _),
            DetailIdKind.Guid => Guid.TryParse(id, out _),
            DetailIdKind.String => !string.IsNullOrWhiteSpace(id),
            _ => false,
        };

    private static string? GetStringArg(JsonElement args, string name) =>
        args.ValueKind == JsonValueKind.Object
            && args.TryGetProperty(name, out JsonElement value)
            && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;

    // Accepts a raw JSON number as well as a string, so a numeric id isn't silently dropped.
    // Other kinds (booleans, arrays, objects, null) produce null.
    private static string? GetIdArg(JsonElement args, string name)
    {
        if (args.ValueKind != JsonValueKind.Object
            || !args.TryGetProperty(name, out JsonElement value))
        {
            return null;
        }

        // A number's raw text keeps its JSON form, so 1.5 or 1e3 reaches IsValidId and fails the
        // Int check.
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number => value.GetRawText(),
            _ => null,
        };
    }
}
