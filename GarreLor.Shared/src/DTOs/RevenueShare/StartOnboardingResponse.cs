/*
 * Returns an onboarding URL together with a payout account record.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record StartOnboardingResponse(string OnboardingUrl, PayoutAccountDto Account);
