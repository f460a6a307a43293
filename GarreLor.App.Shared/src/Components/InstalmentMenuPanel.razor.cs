using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Story instalment menu panel — mirrors the Story Detail chapter panel inside the reader.
/// Lists the story's chapters in order; selecting a row jumps the reader to that
/// chapter. Heading flips between "Installments" and "Chapters", driven by the story's
/// <see cref="IsSerialized"/> flag.
/// </summary>
public class InstalmentMenuPanel : ComponentBase
{
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<StoriesResource> StoriesL { get; set; } = default!;

    /// <summary>Chapters of the story in display order (sorted again defensively).</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<ChapterDto> Chapters { get; set; } = Array.Empty<ChapterDto>();

    /// <summary>
    /// Drives the panel heading: <c>true</c> → "Installments", <c>false</c> → "Chapters".
    /// </summary>
    [Parameter]
    public bool IsSerialized { get; set; }

    /// <summary>Database id of the chapter currently on screen — highlighted in the list.</summary>
    [Parameter]
    public int? CurrentChapterId { get; set; }

    /// <summary>Close-button callback.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Navigation callback carrying the 1-based reader page that starts the chosen chapter. The
    /// shell owns navigation so the list stays decoupled from how pages are encoded in the URL.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnNavigate { get; set; }

    private IReadOnlyList<ChapterDto> _orderedChapters = Array.Empty<ChapterDto>();
    private string HeadingText => (IsSerialized ? StoriesL["StoryDetail_Installments"] : StoriesL["StoryDetail_Chapters"]).Value;

    /// <summary>
    /// The 1-based reader page on which each chapter begins, using the exact canonical pagination
    /// the reader uses to paint pages. Recomputed whenever the chapter list changes; safe with
    /// whatever chapters are in memory since it never fetches.
    /// </summary>
    private IReadOnlyDictionary<int, int> _startPages = new Dictionary<int, int>();

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "aside");
        __builder.AddAttribute(1, "class", "instalment-menu-panel");
        __builder.AddAttribute(2, "id", "reader-instalments-panel");
        __builder.AddAttribute(3, "data-testid", "reader-instalments-panel");
        __builder.AddAttribute(4, "role", "region");
        __builder.AddAttribute(5, "aria-label", HeadingText);

        __builder.OpenElement(6, "header");
        __builder.AddAttribute(7, "class", "instalment-menu-panel__header");
        __builder.OpenElement(8, "h2");
        __builder.AddAttribute(9, "class", "instalment-menu-panel__title");
        __builder.AddContent(10, HeadingText);
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n        ");
        __builder.OpenElement(12, "button");
        __builder.AddAttribute(13, "type", "button");
        __builder.AddAttribute(14, "class", "instalment-menu-panel__close");
        __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        __builder.AddAttribute(16, "data-testid", "reader-instalments-close");
        __builder.AddAttribute(17, "aria-label", L["Reader_Instalments_Close"].Value);
        __builder.AddMarkupContent(18, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line>\r\n                <line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n\r\n    ");

        __builder.OpenElement(20, "ol");
        __builder.AddAttribute(21, "class", "instalment-menu-panel__list");
        foreach (var chapter in _orderedChapters)
        {
            var isCurrent = CurrentChapterId == chapter.Id;

            __builder.OpenElement(22, "li");
            __builder.AddAttribute(23, "class", "instalment-menu-panel__item");
            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "type", "button");
            // The trailing space is left on non-current rows; only the modifier class is switched.
            __builder.AddAttribute(26, "class", "instalment-menu-panel__row " + (isCurrent ? "instalment-menu-panel__row--current" : ""));
            __builder.AddAttribute(27, "data-testid", $"reader-instalment-row-{chapter.Id}");
            // A null value makes Blazor drop the attribute entirely, so only the current row
            // carries aria-current.
            __builder.AddAttribute(28, "aria-current", isCurrent ? "true" : null);
            // The lambda captures this iteration's chapter; C# foreach gives each iteration its
            // own variable, so each row selects its own chapter.
            __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(chapter)));
            __builder.OpenElement(30, "span");
            __builder.AddAttribute(31, "class", "instalment-menu-panel__index");
            __builder.AddContent(32, chapter.OrderIndex);
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n                    ");
            __builder.OpenElement(34, "span");
            __builder.AddAttribute(35, "class", "instalment-menu-panel__title-text");
            __builder.AddContent(36, chapter.Title);
            __builder.CloseElement();
            // The badge frames sit inside the conditional, so their sequence numbers only appear
            // when the row is current; the diff still lines up because the numbers are fixed per
            // position.
            if (isCurrent)
            {
                __builder.OpenElement(37, "span");
                __builder.AddAttribute(38, "class", "instalment-menu-panel__current-badge");
                __builder.AddAttribute(39, "data-testid", "reader-instalment-current");
                __builder.AddContent(40, L["Reader_Instalments_CurrentBadge"].Value);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Sorting runs on every parameter set, so chapters passed out of order still render by
        // OrderIndex; OrderBy is stable, so equal indexes keep their incoming order.
        _orderedChapters = Chapters.OrderBy(c => c.OrderIndex).ToArray();
        // Start pages are rebuilt from the sorted list, so page numbers follow display order
        // rather than the order the parent passed.
        _startPages = ReaderPagination.ComputeChapterStartPages(
            _orderedChapters.Select(c => new ReaderChapter(c.Id, c.Title, c.Content)).ToArray());
    }

    /// <summary>
    /// A chapter missing from the start-page map, such as one absent from the last computed list,
    /// sends the reader to page 1 instead of throwing.
    /// </summary>
    private Task Select(ChapterDto chapter) =>
        OnNavigate.InvokeAsync(_startPages.GetValueOrDefault(chapter.Id, 1));
}
