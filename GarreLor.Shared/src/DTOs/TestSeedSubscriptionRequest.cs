namespace GarreLor.Shared.DTOs;

/// <summary>
/// Test-only request to seed a subscription for the given email.
/// </summary>
public sealed record TestSeedSubscriptionRequest(string Email);
