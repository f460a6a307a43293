/*
 * Carries an ads.txt seller entry both ways: the DTO with its Id for listing, and a save request
 * holding the same fields without Id. Strings default to empty rather than null, and Notes is the
 * only optional field.
 */
namespace GarreLor.Shared.DTOs.Ads;

/// <summary>One ads.txt seller entry as the ads admin edits it.</summary>
public sealed record AdsTxtSellerDto
{
    public int Id { get; init; }
    public string Network { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Records { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public bool IncludeInAppAdsTxt { get; init; }
    public int SortOrder { get; init; }
    public string? Notes { get; init; }
}

/// <summary>
/// Mirrors AdsTxtSellerDto field for field minus Id, so a field added to one must be added to the
/// other.
/// </summary>
public sealed record SaveAdsTxtSellerRequest
{
    public string Network { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string Records { get; init; } = string.Empty;
    public bool Enabled { get; init; }
    public bool IncludeInAppAdsTxt { get; init; }
    public int SortOrder { get; init; }
    public string? Notes { get; init; }
}
