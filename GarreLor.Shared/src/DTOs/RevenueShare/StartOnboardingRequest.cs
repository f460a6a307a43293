/*
 * Carries the countries and the return and refresh URLs sent to start onboarding.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record StartOnboardingRequest(
    string Country,
    string TaxResidencyCountry,
    string ReturnUrl,
    string RefreshUrl);
