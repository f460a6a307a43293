/*
 * Immutable record that wraps a single checkout URL string for buying credits.
 */
namespace GarreLor.Shared.DTOs.Credits;

public sealed record CreditCheckoutUrlDto(string Url);
