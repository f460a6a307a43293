using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.Media;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Author avatar circle. Renders the stored avatar image, and falls back to a
/// placeholder illustration with initials overlay when there is no usable image:
/// a blank URL, an old DiceBear/placehold.co fallback URL, or an image that failed to load.
/// </summary>
public class AuthorAvatar : ComponentBase
{
    /// <summary>
    /// URLs with these prefixes are older fallback values, not uploaded avatars, so they get the
    /// placeholder path like a blank URL.
    /// </summary>
    private const string DiceBearFallbackPrefix = "https://api.dicebear.com/";
    private const string PlaceholdCoFallbackPrefix = "https://placehold.co/";
    /// <summary>
    /// Scope attribute added to every element so the component's isolated CSS selectors match; it
    /// must agree with the scope used in ChevronMarkup-style literal markup elsewhere.
    /// </summary>
    private const string CssScope = "b-2s918zvsna";

    /// <summary>
    /// Number of placeholder art files; zero or less skips the art image and leaves only the
    /// initials. Internal and mutable so it can be changed from within the assembly.
    /// </summary>
    internal static int s_placeholderCount = 6;

    /// <summary>
    /// Set by the img onerror callback; the next render then takes the placeholder branch.
    /// </summary>
    private bool _imageLoadFailed;
    private string? _lastAvatarUrl;

    [Inject]
    private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    [Parameter]
    public int Id { get; set; }

    [Parameter, EditorRequired]
    public string Name { get; set; } = string.Empty;

    [Parameter]
    public string? AvatarUrl { get; set; }

    [Parameter]
    public string Size { get; set; } = "md";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers differ between the two branches so the diff treats the img and the
        // placeholder span as distinct elements.
        if (HasRealAvatar)
        {
            __builder.OpenElement(0, "img");
            __builder.AddAttribute(1, "class", "author-avatar author-avatar--" + Size);
            __builder.AddAttribute(2, "src", SizedAvatarUrl);
            __builder.AddAttribute(3, "srcset", AvatarSrcSet);
            __builder.AddAttribute(4, "sizes", AvatarSizes);
            __builder.AddAttribute(5, "alt", Name);
            __builder.AddAttribute(6, "width", PixelSize);
            __builder.AddAttribute(7, "height", PixelSize);
            __builder.AddAttribute(8, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, HandleImageLoadError));
            __builder.AddAttribute(9, CssScope);
            __builder.CloseElement();
            return;
        }

        // Read once into a local so the count check and the modulo in PlaceholderArtUrl use the
        // same value.
        var placeholderCount = s_placeholderCount;
        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "author-avatar author-avatar--placeholder author-avatar--" + Size);
        __builder.AddAttribute(12, "data-testid", "author-avatar-placeholder");
        __builder.AddAttribute(13, CssScope);

        if (placeholderCount > 0)
        {
            __builder.OpenElement(14, "img");
            __builder.AddAttribute(15, "class", "author-avatar__art");
            __builder.AddAttribute(16, "src", PlaceholderArtUrl(placeholderCount));
            __builder.AddAttribute(17, "alt", string.Format(L["Component_AuthorAvatar_PlaceholderAlt"].Value, Name));
            __builder.AddAttribute(18, "loading", "lazy");
            __builder.AddAttribute(19, "width", PixelSize);
            __builder.AddAttribute(20, "height", PixelSize);
            __builder.AddAttribute(21, CssScope);
            __builder.CloseElement();
        }

        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "author-avatar__initials");
        __builder.AddAttribute(24, CssScope);
        __builder.AddContent(25, Initials);
        __builder.CloseElement();

        __builder.CloseElement();
    }

    // Treats the DiceBear/placehold.co fallback URLs (older rows where avatarUrl was stored
    // as the fallback value) the same as a blank URL, plus a per-image onerror hook (set by
    // HandleImageLoadError) covering load failures. On error we swap the <img> for the
    // placeholder-art + initials span so every avatar always renders.
    private bool HasRealAvatar
    {
        get
        {
            // A new AvatarUrl clears an earlier load failure, so a failed image does not hide a
            // later, different URL. This getter mutates state, so it runs on every render.
            if (!string.Equals(AvatarUrl, _lastAvatarUrl, StringComparison.Ordinal))
            {
                _lastAvatarUrl = AvatarUrl;
                _imageLoadFailed = false;
            }

            return !string.IsNullOrWhiteSpace(AvatarUrl)
                && !AvatarUrl!.StartsWith(DiceBearFallbackPrefix, StringComparison.OrdinalIgnoreCase)
                && !AvatarUrl!.StartsWith(PlaceholdCoFallbackPrefix, StringComparison.OrdinalIgnoreCase)
                && !_imageLoadFailed;
        }
    }

    private void HandleImageLoadError() => _imageLoadFailed = true;

    private int PixelSize => Size switch
    {
        "sm" => 48,
        "lg" => 128,
        _ => 72
    };

    /// <summary>
    /// Pixel width requested for the avatar at its display size.
    /// </summary>
    private int VariantWidth => AvatarVariants.DefaultWidthFor(PixelSize);

    /// <summary>
    /// The avatar URL sized to VariantWidth.
    /// </summary>
    private string? SizedAvatarUrl => AvatarVariants.WithWidth(AvatarUrl, VariantWidth);

    /// <summary>
    /// Responsive srcset for the avatar, one candidate URL per supported variant width,
    /// paired with the width descriptor. Null when there are no candidates.
    /// </summary>
    private string? AvatarSrcSet
    {
        get
        {
            var candidates = AvatarVariants.SrcSetCandidates(AvatarUrl);
            return candidates.Count == 0
                ? null
                : string.Join(", ", candidates.Select(c => $"{c.Item1} {c.Item2}w"));
        }
    }

    /// <summary>
    /// CSS pixel size at which the avatar renders (PixelSize), used as the sizes
    /// descriptor so the browser picks the right variant. Null when there is no srcset.
    /// </summary>
    private string? AvatarSizes => AvatarSrcSet is null ? null : $"{PixelSize}px";

    /// <summary>
    /// Picks art by Id so the same author always gets the same picture. Example: Id -7 with 6 files
    /// gives 7 % 6 + 1 = 2, "placeholder-02". Math.Abs keeps negative ids in range; the literal "0"
    /// prefix only yields two digits while the count stays at 9 or below.
    /// </summary>
    private string PlaceholderArtUrl(int placeholderCount)
        => $"/_content/GarreLor.App.Shared/img/authors/placeholder-0{Math.Abs(Id) % placeholderCount + 1}.webp";

    /// <summary>
    /// First letter of at most the first two space-separated words, upper-cased: "ada  lovelace
    /// byron" gives "AL". An empty or all-space Name gives an empty string.
    /// </summary>
    private string Initials =>
        string.Concat(Name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                          .Take(2)
                          .Select(w => char.ToUpperInvariant(w[0])));
}
