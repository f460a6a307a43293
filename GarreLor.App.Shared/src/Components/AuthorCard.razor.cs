/*
 * Renders an author summary card: an AuthorAvatar in a wrapper, the name inside a link to the
 * author's page, the role line, and an AI imprint badge when IsAiImprint is set. Name, Id and
 * AvatarUrl go straight to AuthorAvatar at the fixed "md" size, so that child decides between the
 * stored image and the placeholder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GarreLor.App.Shared.Components;

public class AuthorCard : ComponentBase
{
    private const string CssScope = "b-m6ruhumk4r";

    [Parameter, EditorRequired]
    public int Id { get; set; }

    [Parameter]
    public string? Slug { get; set; }

    [Parameter, EditorRequired]
    public string Name { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Role { get; set; } = string.Empty;

    /// <summary>
    /// Required here, but a blank value is still valid: AuthorAvatar treats blank or whitespace the
    /// same as no image and shows its placeholder with initials.
    /// </summary>
    [Parameter, EditorRequired]
    public string AvatarUrl { get; set; } = string.Empty;

    [Parameter]
    public bool IsAiImprint { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "article");
        __builder.AddAttribute(1, "class", "author-card author-card--v2");
        __builder.AddAttribute(2, CssScope);

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "author-card__avatar-wrap");
        __builder.AddAttribute(5, CssScope);
        __builder.OpenComponent<AuthorAvatar>(6);
        __builder.AddComponentParameter(7, "Name", Name);
        // Id also drives which placeholder illustration AuthorAvatar picks when there is no usable
        // image, so two cards with the same name but different ids can show different art.
        __builder.AddComponentParameter(8, "Id", Id);
        __builder.AddComponentParameter(9, "AvatarUrl", AvatarUrl);
        __builder.AddComponentParameter(10, "Size", "md");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n    ");

        __builder.OpenElement(12, "a");
        __builder.AddAttribute(13, "class", "author-card__link");
        __builder.AddAttribute(14, "href", AuthorHref);
        __builder.AddAttribute(15, CssScope);
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "author-card__name");
        __builder.AddAttribute(18, CssScope);
        __builder.AddContent(19, Name);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\r\n    ");

        __builder.OpenElement(21, "p");
        __builder.AddAttribute(22, "class", "author-card__role");
        __builder.AddAttribute(23, CssScope);
        __builder.AddContent(24, Role);
        __builder.CloseElement();

        // The badge adds nothing to the layout when the flag is false; it is the last child inside
        // the article.
        if (IsAiImprint)
        {
            __builder.OpenComponent<AiImprintBadge>(25);
            __builder.AddComponentParameter(26, "Variant", "card");
            __builder.AddComponentParameter(27, "TestId", "author-card-ai-imprint-badge");
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Prefers the slug and falls back to the numeric id when the slug is null, empty or
    /// whitespace. For example, Id 42 with Slug null gives "/authors/42", and Slug "jane-doe" gives
    /// "/authors/jane-doe".
    /// </summary>
    private string AuthorHref => string.IsNullOrWhiteSpace(Slug)
        ? $"/authors/{Id}"
        : $"/authors/{Slug}";
}
