using Microsoft.Extensions.Configuration;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Resolves a trophy's artwork to a client-loadable URL.
///
/// <para>
/// <b>Mystery is mask-and-stamp.</b> A still-locked mystery trophy must never
/// expose the artwork it will eventually reveal.
/// <b>This is presentation masking, not load-bearing security</b>:
/// <c>ImageBlobName</c> is still present in the DTO for any locked trophy.
/// The invariant is therefore not "impossible to reach the artwork from the
/// DTO" — it is "the swap happens at this single resolver, on every surface".
/// </para>
///
/// <para>
/// <b>One resolver, every surface.</b> Surfaces that show a badge resolve through
/// <see cref="Resolve"/>. A per-surface mask would let a member reach the real
/// artwork via whichever surface the mask was missed on, so the swap lives
/// here, once. New surfaces inherit; they must not re-implement.
/// </para>
///
/// <para>
/// <b>Rendering only.</b> The mask affects rendering — never eligibility, award,
/// or the unlock response.
/// </para>
///
/// <para>
/// <b>URL is the base URL of the running app.</b> <c>ImageBlobName</c> stores
/// the wwwroot-relative path only (<c>images/trophies/first-story.svg</c>) —
/// no domain. The resolver prefixes the configured <c>PublicBaseUrl</c>.
/// </para>
/// </summary>
public class TrophyImageResolver
{
    /// <summary>
    /// Package-relative path of the neutral Mystery placeholder.
    /// <c>_content/GarreLor.App.Shared/…</c> is how any app hosting the shared
    /// Razor library addresses its static assets — one file the shared
    /// package owns and every host shares, rather than a copy per asset host.
    /// </summary>
    public const string MysteryPlaceholderPath =
        "_content/GarreLor.App.Shared/images/trophies/mystery-silhouette.svg";

    // Fallback when PublicBaseUrl is not configured.
    private const string DefaultPublicBaseUrl = "https://www.storyhost.example";

    private readonly string _publicBaseUrl;

    public TrophyImageResolver(IConfiguration configuration)
    {
        var configured = configuration["PublicBaseUrl"];
        _publicBaseUrl = string.IsNullOrWhiteSpace(configured)
            ? DefaultPublicBaseUrl
            : configured.Trim().TrimEnd('/');
    }

    /// <summary>
    /// Returns the URL a badge tile should load. Pass the
    /// <c>IsLockedMystery</c> flag from the badge DTO: a locked mystery trophy
    /// (or one without artwork) gets the neutral placeholder wherever it
    /// appears, so the unlock artwork stays hidden.
    /// </summary>
    public string Resolve(string imageBlobName, bool isLockedMystery)
    {
        // The locked check comes before any use of the blob name, so locked artwork never reaches
        // a returned URL.
        if (isLockedMystery || string.IsNullOrWhiteSpace(imageBlobName))
            return MysteryPlaceholderPath;

        return $"{_publicBaseUrl}/{imageBlobName.Trim().TrimStart('/')}";
    }
}
