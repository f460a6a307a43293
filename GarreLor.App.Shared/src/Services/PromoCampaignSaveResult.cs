namespace GarreLor.App.Shared.Services;

/// <summary>Outcome envelope for owner-side campaign create / update.</summary>
public sealed record PromoCampaignSaveResult(bool Success, int? Id, string? ErrorCode);
