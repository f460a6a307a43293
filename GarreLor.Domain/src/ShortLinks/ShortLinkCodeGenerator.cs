using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.Domain.ShortLinks;

/// <summary>
/// Generates the random codes behind short links.
/// </summary>
/// <remarks>
/// The alphabet leaves out characters that are easily confused in print (<c>0 O 1 l I i o</c>).
/// The generator does not own the UNIQUENESS decision: codes come from a cryptographic RNG, and
/// the caller checks existence and retries — see <see cref="TryAllocateUniqueAsync"/>.
/// </remarks>
public static class ShortLinkCodeGenerator
{
    /// <summary>The 55 characters codes are drawn from.</summary>
    public const string Alphabet = "23456789abcdefghjkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ";

    /// <summary>Six characters → 55⁶ ≈ 27.7 billion codes.</summary>
    public const int CodeLength = 6;

    /// <summary>
    /// Attempts at drawing an unused code before giving up, so the retry loop in
    /// <see cref="TryAllocateUniqueAsync"/> is bounded.
    /// </summary>
    public const int MaxAttempts = 5;

    /// <summary>
    /// Draws one code from a cryptographically secure RNG.
    /// </summary>
    public static string GenerateRandomCode()
    {
        // Six chars fit comfortably on the stack, so no heap buffer is needed before the final
        // string.
        Span<char> buffer = stackalloc char[CodeLength];
        for (var index = 0; index < CodeLength; index++)
        {
            // GetInt32 draws uniformly below the bound, so every one of the 55 characters is
            // equally likely, with no modulo bias.
            buffer[index] = Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)];
        }

        return new string(buffer);
    }

    /// <summary>
    /// Draws codes until the existence check reports one unused, up to <see cref="MaxAttempts"/>
    /// draws. Returns <c>null</c> when every draw was taken, so the caller refuses the creation
    /// instead of inserting a row that can never be stored.
    /// </summary>
    public static async Task<string?> TryAllocateUniqueAsync(
        Func<string, CancellationToken, Task<bool>> existsAsync,
        CancellationToken ct)
    {
        // Existence is checked per draw, but two callers can still both see the same code as free.
        // The store's own uniqueness check has to catch that race.
        for (var attempt = 0; attempt < MaxAttempts; attempt++)
        {
            var candidate = GenerateRandomCode();
            // The cancellation token is passed only to the existence check; generating codes does
            // not observe it.
            if (!await existsAsync(candidate, ct).ConfigureAwait(false))
            {
                return candidate;
            }
        }

        return null;
    }
}
