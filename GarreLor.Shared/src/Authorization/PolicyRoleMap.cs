namespace GarreLor.Shared.Authorization;

/// <summary>
/// Which roles satisfy each authorization policy the client gates on. Management screens are for
/// Admin or Developer, moderation screens for Admin, Developer or Moderator; Platform.Developer is
/// the Developer role's own. Role names are matched in their canonical casing; an unknown policy
/// or a null role list is never authorized.
/// </summary>
public static class PolicyRoleMap
{
    private static readonly string[] s_staffRoles = ["Admin", "Developer", "Moderator"];
    private static readonly string[] s_managementRoles = ["Admin", "Developer"];

    private static readonly Dictionary<string, string[]> s_policies = new(StringComparer.Ordinal)
    {
        ["Platform.Developer"] = ["Developer"],
        ["Platform.Staff"] = s_staffRoles,
        ["Community.Manage"] = s_staffRoles,
        ["Support.Manage"] = s_staffRoles,
        ["Author.Write"] = ["Writer", "Admin", "Developer"],
        ["Marketing.Manage"] = ["Marketing", "Admin", "Developer"],
        ["Marketing.Administer"] = s_managementRoles,
        ["Analytics.View"] = s_managementRoles,
        ["Billing.Manage"] = s_managementRoles,
        ["Billing.Administer"] = s_managementRoles,
        ["Finance.View"] = s_managementRoles,
        ["Voice.Manage"] = s_managementRoles,
        ["Links.Manage"] = s_managementRoles,
        ["Links.Administer"] = s_managementRoles,
        ["User.Manage"] = s_managementRoles,
        ["User.Administer"] = s_managementRoles,
        ["Legal.Manage"] = s_managementRoles,
        ["Catalogue.Manage"] = s_managementRoles,
        ["Catalogue.Administer"] = s_managementRoles,
        ["Taxonomy.Manage"] = s_managementRoles,
        ["Contests.Manage"] = s_managementRoles,
    };

    public static bool IsAuthorized(string policy, IEnumerable<string>? roles) =>
        roles is not null
        && s_policies.TryGetValue(policy, out var allowed)
        && roles.Any(role => allowed.Contains(role, StringComparer.Ordinal));

    /// <summary>True when the roles hold any staff role (Admin, Developer or Moderator).</summary>
    public static bool SatisfiesAnyStaff(IEnumerable<string>? roles) =>
        roles is not null && roles.Any(role => s_staffRoles.Contains(role, StringComparer.Ordinal));
}
