namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>Rendszerben tartott lead (név + email), opcionálisan kategorizálva.</summary>
public sealed record LeadDto(
    int Id,
    string Email,
    string? FirstName,
    string? LastName,
    string? Company,
    string Locale,
    int? LeadCategoryId,
    string? Source,
    string? LawfulBasis,
    string? ConsentNote,
    DateTime? ConsentAtUtc,
    DateTime? UnsubscribedAt,
    string? Notes,
    DateTime CreatedAt,
    DateTime UpdatedAt);

/// <summary>Lead felvétele vagy frissítése.</summary>
public sealed record SaveLeadRequest(
    string Email,
    string? FirstName,
    string? LastName,
    string? Company,
    string? Locale,
    int? LeadCategoryId,
    string? Source,
    string? LawfulBasis,
    string? ConsentNote,
    string? Notes);

/// <summary>Lead-kategória.</summary>
public sealed record LeadCategoryDto(
    int Id,
    string Name,
    int DisplayOrder,
    int LeadCount);

/// <summary>Lead-kategória mentése.</summary>
public sealed record SaveLeadCategoryRequest(string Name, int DisplayOrder);
