namespace GarreLor.Shared.DTOs;

/// <summary>Body of <c>POST /api/subscriptions</c>.</summary>
/// <param name="PlanId">A key of the server's published subscription-plan catalog (e.g. <c>"paywall-b"</c> or <c>"annual"</c>).</param>
public record SubscribeRequestDto(string PlanId);
