namespace GarreLor.Shared.DTOs;

/// <summary>
/// Bearer token the API mints at publish and threads onto an out-of-reach
/// story's emailed read link. The public web read surface redeems it via
/// push_tokens (the last reach-back around the Published-only RLS) and then
/// redirects itself away and forgets it — never logged, never persisted with
/// the push. Shared so contract tests can verify the Api and Web JSON bindings.
/// </summary>
public record PushIdentityTokenDto(string Token, DateTimeOffset ExpiresAt);
