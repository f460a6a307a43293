/*
 * Immutable request carrying a single string: the reviewer's response to a rejected dispute.
 */
namespace GarreLor.Shared.DTOs.RevenueShare;

public sealed record RejectAuthorDisputeRequest(string ReviewerResponse);
