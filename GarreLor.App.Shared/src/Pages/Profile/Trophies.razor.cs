/*
 * Renders a signed-in user's trophy catalogue, built by hand through a RenderTreeBuilder, as a
 * progress header, three filter chips and one tile grid per category. The first render shows a
 * loading line. OnAfterRenderAsync then runs LoadAsync once: it reads the login state, fetches
 * trophies from the API client, sorts them into _all, clears _loading and asks for a re-render.
 * Counts, filtering and grouping are recomputed from _all and _filter on every render, so a chip
 * click only has to change _filter. Mystery trophies the user has not earned get masked art, a
 * generic name and no description.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities.Trophies;
using GarreLor.Shared.DTOs.Trophies;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Data-driven trophy showcase. Renders the trophy catalogue via <see cref="IGarreLorApiClient"/>,
/// greyscales anything not earned, and masks mystery trophies (masked art, generic name and no
/// description until earned).
/// </summary>
[Route("/profile/trophies")]
public class Trophies : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every HTML element this component opens, including those inside
    /// the breadcrumb fragment. Any new element should get it too so it stays consistent with the
    /// rest.
    /// </summary>
    private const string ScopeAttribute = "b-w7unqxft80";

    [Inject] private ILogger<Trophies> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<TrophiesResource> L { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;
    [Inject] private TrophyImageResolver ImageResolver { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    /// <summary>
    /// Holds the full catalogue, sorted by category and then DisplayOrder. It stays empty until
    /// LoadAsync assigns it, and every filter and count is derived from it.
    /// </summary>
    private List<TrophyDto> _all = [];
    /// <summary>
    /// Starts true so the first render, which happens before any data is fetched, shows the loading
    /// paragraph.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Captured once in LoadAsync. While _loading is true its value is never read.
    /// </summary>
    private bool _isLoggedIn;
    private TrophyFilter _filter = TrophyFilter.All;

    private enum TrophyFilter
    {
        All,
        Earned,
        Locked
    }

    /// <summary>
    /// Recounted on each access by scanning _all. It feeds the progress label, aria-valuenow and
    /// ProgressPercent.
    /// </summary>
    private int EarnedCount => _all.Count(t => t.Earned);
    private int TotalCount => _all.Count;
    /// <summary>
    /// Returns 0 for an empty catalogue to avoid dividing by zero, and is capped at 100. Example: 3
    /// earned of 8 gives 300.0 / 8 = 37.5.
    /// </summary>
    private double ProgressPercent => TotalCount == 0 ? 0 : Math.Min(100, (EarnedCount * 100.0) / TotalCount);

    /// <summary>
    /// Lazy query, re-evaluated on every access. RenderCatalogue enumerates it once for Any and
    /// again through GroupedTrophies.
    /// </summary>
    private IEnumerable<TrophyDto> FilteredTrophies => _filter switch
    {
        TrophyFilter.Earned => _all.Where(t => t.Earned),
        TrophyFilter.Locked => _all.Where(t => !t.Earned),
        _ => _all
    };

    /// <summary>
    /// Sections are ordered by the category's numeric enum value. GroupBy keeps the order of the
    /// elements within each group, so tiles stay in the DisplayOrder that LoadAsync sorted them
    /// into.
    /// </summary>
    private IEnumerable<IGrouping<TrophyCategory, TrophyDto>> GroupedTrophies =>
        FilteredTrophies.GroupBy(t => t.Category).OrderBy(g => (int)g.Key);

    /// <summary>
    /// Sequence numbers are fixed per source position and must stay unique and stable across
    /// renders, because the renderer diffs by them. Nested helpers continue the numbering from 23
    /// upward.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, nameof(PageTitle.ChildContent),
            (RenderFragment)(title => title.AddContent(2, L["Trophies_PageTitle"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "os-page trophies-page");
        builder.AddAttribute(6, "data-testid", "trophies-page");
        builder.AddAttribute(7, ScopeAttribute);

        builder.OpenComponent<PageHero>(8);
        builder.AddComponentParameter(9, "Title", L["Trophies_Title"].Value);
        builder.AddComponentParameter(10, "Description", L["Trophies_Subtitle"].Value);
        builder.AddAttribute(11, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(12, "a");
            crumb.AddAttribute(13, "class", "page-hero__back");
            crumb.AddAttribute(14, "href", "/profile");
            crumb.AddAttribute(15, "data-testid", "trophies-back");
            crumb.AddAttribute(16, ScopeAttribute);
            crumb.AddMarkupContent(17, "← ");
            crumb.AddContent(18, L["Trophies_Back"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\r\n\r\n    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "os-page__content");
        builder.AddAttribute(22, ScopeAttribute);
        // Chooses exactly one of the loading, login, empty or catalogue branches inside the
        // content div.
        RenderContent(builder);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // The order of the checks matters. Login state is only known once loading finishes, and
        // the empty state is only meaningful for a signed-in user.
        if (_loading)
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "trophies-page__loading");
            builder.AddAttribute(25, ScopeAttribute);
            builder.AddContent(26, L["Trophies_Loading"].Value);
            builder.CloseElement();
        }
        else if (!_isLoggedIn)
        {
            builder.OpenComponent<LoginPrompt>(27);
            builder.AddComponentParameter(28, "Message", L["Trophies_Subtitle"].Value);
            builder.CloseComponent();
        }
        else if (_all.Count == 0)
        {
            builder.OpenComponent<EmptyState>(29);
            builder.AddComponentParameter(30, "Title", L["Trophies_Empty"].Value);
            builder.CloseComponent();
        }
        else
        {
            RenderHeader(builder);
            RenderFilters(builder);
            RenderCatalogue(builder);
        }
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "trophies-page__header");
        builder.AddAttribute(33, "data-testid", "trophies-header");
        builder.AddAttribute(34, ScopeAttribute);

        builder.OpenElement(35, "p");
        builder.AddAttribute(36, "class", "trophies-page__progress-label");
        builder.AddAttribute(37, "data-testid", "trophies-progress-label");
        builder.AddAttribute(38, ScopeAttribute);
        // Trophies_Progress is a format string that receives the earned count as {0} and the total
        // as {1}.
        builder.AddContent(39, string.Format(L["Trophies_Progress"].Value, EarnedCount, TotalCount));
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n                ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "trophies-page__progress-bar");
        builder.AddAttribute(43, "role", "progressbar");
        builder.AddAttribute(44, "aria-valuemin", "0");
        builder.AddAttribute(45, "aria-valuemax", (object)TotalCount);
        builder.AddAttribute(46, "aria-valuenow", (object)EarnedCount);
        builder.AddAttribute(47, ScopeAttribute);
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "trophies-page__progress-fill");
        // InvariantCulture keeps a dot as the decimal separator, so 37.5 is written as "37.5%"
        // even under a German culture that would produce "37,5" and an invalid CSS width.
        builder.AddAttribute(50, "style", "width: " + ProgressPercent.ToString(CultureInfo.InvariantCulture) + "%");
        builder.AddAttribute(51, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "trophies-page__filters");
        builder.AddAttribute(54, "role", "group");
        builder.AddAttribute(55, "aria-label", L["Trophies_FilterGroup_AriaLabel"].Value);
        builder.AddAttribute(56, ScopeAttribute);

        // Each chip uses seven sequence numbers, from sequence to sequence+6. The chips starting
        // at 57, 65 and 73 therefore occupy 57–63, 65–71 and 73–79, with the separators at 64 and
        // 72 and the catalogue starting at 80. If a chip gains an attribute, these offsets have to
        // shift.
        RenderFilterChip(builder, 57, TrophyFilter.All, "trophies-filter-all", "Trophies_Filter_All");
        builder.AddMarkupContent(64, "\r\n                ");
        RenderFilterChip(builder, 65, TrophyFilter.Earned, "trophies-filter-earned", "Trophies_Filter_Earned");
        builder.AddMarkupContent(72, "\r\n                ");
        RenderFilterChip(builder, 73, TrophyFilter.Locked, "trophies-filter-locked", "Trophies_Filter_Locked");

        builder.CloseElement();
    }

    private void RenderFilterChip(RenderTreeBuilder builder, int sequence, TrophyFilter filter, string testId, string labelKey)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "type", "button");
        // When the chip is not the active filter, null is appended, which leaves only the base
        // class.
        builder.AddAttribute(sequence + 2, "class",
            "trophies-page__filter-chip " + (_filter == filter ? "trophies-page__filter-chip--active" : null));
        builder.AddAttribute(sequence + 3, "data-testid", testId);
        // The callback is bound to this component, so after the click sets _filter the component
        // re-renders with the new FilteredTrophies. The lambda captures this chip's own filter
        // value.
        builder.AddAttribute(sequence + 4, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => _filter = filter));
        builder.AddAttribute(sequence + 5, ScopeAttribute);
        builder.AddContent(sequence + 6, L[labelKey].Value);
        builder.CloseElement();
    }

    private void RenderCatalogue(RenderTreeBuilder builder)
    {
        // Covers the case where the catalogue is non-empty but the chosen filter matches nothing,
        // for example Locked when every trophy is earned.
        if (!FilteredTrophies.Any())
        {
            builder.OpenElement(80, "p");
            builder.AddAttribute(81, "class", "trophies-page__filter-empty");
            builder.AddAttribute(82, "data-testid", "trophies-filter-empty");
            builder.AddAttribute(83, ScopeAttribute);
            builder.AddContent(84, L["Trophies_FilterEmpty"].Value);
            builder.CloseElement();
            return;
        }

        foreach (var group in GroupedTrophies)
        {
            builder.OpenElement(85, "section");
            builder.AddAttribute(86, "class", "os-page__section trophies-page__category");
            // Written as an object, so the attribute carries the category's enum name.
            builder.AddAttribute(87, "data-category", (object)group.Key);
            builder.AddAttribute(88, ScopeAttribute);

            builder.OpenElement(89, "h2");
            builder.AddAttribute(90, "class", "trophies-page__category-title");
            builder.AddAttribute(91, ScopeAttribute);
            builder.AddContent(92, CategoryLabel(group.Key));
            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n                        ");

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "trophies-page__grid");
            builder.AddAttribute(96, "data-testid", $"trophies-grid-{group.Key}");
            builder.AddAttribute(97, ScopeAttribute);
            foreach (var trophy in group)
            {
                RenderTile(builder, trophy);
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    private void RenderTile(RenderTreeBuilder builder, TrophyDto trophy)
    {
        // A trophy is masked only when it is a mystery and still unearned. Masking drives both the
        // image choice and the generic name, through DisplayName.
        var masked = trophy.IsMystery && !trophy.Earned;

        builder.OpenElement(98, "article");
        builder.AddAttribute(99, "class",
            "trophies-page__tile " + RarityClass(trophy.Rarity) + " " + (trophy.Earned ? "trophies-page__tile--earned" : null));
        builder.AddAttribute(100, "data-testid", "trophy-tile-" + trophy.Code);
        // bool.ToString yields "True" or "False", so the value is lowercased to give "true" or
        // "false" attribute values.
        builder.AddAttribute(101, "data-earned", trophy.Earned.ToString().ToLowerInvariant());
        builder.AddAttribute(102, "data-mystery", trophy.IsMystery.ToString().ToLowerInvariant());
        builder.AddAttribute(103, "data-locked", (!trophy.Earned).ToString().ToLowerInvariant());
        builder.AddAttribute(104, "aria-label", RarityLabel(trophy.Rarity));
        builder.AddAttribute(105, ScopeAttribute);

        builder.OpenElement(106, "img");
        // Every unearned trophy gets the locked image class, whether or not it is a mystery.
        builder.AddAttribute(107, "class", "trophies-page__tile-image " + (!trophy.Earned ? "trophy--locked" : null));
        // The masked flag is passed along so the resolver can return masked art for hidden
        // mysteries.
        builder.AddAttribute(108, "src", ImageResolver.Resolve(trophy.ImageBlobName, masked));
        builder.AddAttribute(109, "alt", DisplayName(trophy));
        builder.AddAttribute(110, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(111, "\r\n                                    ");

        builder.OpenElement(112, "h3");
        builder.AddAttribute(113, "class", "trophies-page__tile-name");
        builder.AddAttribute(114, ScopeAttribute);
        builder.AddContent(115, DisplayName(trophy));
        builder.CloseElement();

        // Earned tiles show the date and credits, unmasked locked tiles show the description, and
        // masked tiles show only the image and the generic name.
        if (trophy.Earned)
        {
            // Converted to local time and formatted as a short date in the current culture. If
            // EarnedAt is null, earnedOn is null and the {0} placeholder formats as empty.
            var earnedOn = trophy.EarnedAt?.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);
            builder.OpenElement(116, "p");
            builder.AddAttribute(117, "class", "trophies-page__tile-earned-date");
            builder.AddAttribute(118, "data-testid", "trophy-earned-date-" + trophy.Code);
            builder.AddAttribute(119, ScopeAttribute);
            builder.AddContent(120, string.Format(L["Trophies_EarnedOn"].Value, earnedOn));
            builder.CloseElement();
            builder.AddMarkupContent(121, "\r\n                                        ");

            builder.OpenElement(122, "p");
            builder.AddAttribute(123, "class", "trophies-page__tile-credits");
            builder.AddAttribute(124, "data-testid", "trophy-credits-" + trophy.Code);
            builder.AddAttribute(125, ScopeAttribute);
            // Credits takes precedence, and CreditReward is used only when Credits is null.
            builder.AddContent(126, string.Format(L["Trophies_CreditsEarned"].Value, trophy.Credits ?? trophy.CreditReward));
            builder.CloseElement();
        }
        else if (!masked)
        {
            builder.OpenElement(127, "p");
            builder.AddAttribute(128, "class", "trophies-page__tile-description");
            builder.AddAttribute(129, ScopeAttribute);
            builder.AddContent(130, DisplayDescription(trophy));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Loading happens only on the first render, so the page first paints its loading state and
    /// then re-renders once data arrives.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _isLoggedIn = AuthState.IsLoggedIn;
        if (!_isLoggedIn)
        {
            _loading = false;
            // InvokeAsync marshals the re-render onto the component's dispatcher after the awaits.
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Sorting here fixes the order that GroupedTrophies and the per-section tiles depend on.
        var earned = await ApiClient.GetTrophiesAsync();
        // Two-key sort: section order first, then the authored display order within each section.
        _all = earned.OrderBy(t => (int)t.Category).ThenBy(t => t.DisplayOrder).ToList();
        // An empty result for a signed-in user is only logged. RenderContent then shows the
        // EmptyState component.
        if (_all.Count == 0)
        {
            Logger.LogWarning(
                "Trophies returned empty for a signed-in user — either the catalogue/flag is off or GetTrophiesAsync hit a non-2xx and the client returned []. See the GetTrophiesAsync log line for the cause.");
        }

        _loading = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Matches any culture name beginning with "de", regardless of case, such as "de-AT" or "DE".
    /// </summary>
    private bool IsGerman => CultureService.CurrentCulture.StartsWith("de", StringComparison.OrdinalIgnoreCase);

    private string DisplayName(TrophyDto t)
    {
        // The localized mystery name is returned before any German or English lookup, so a hidden
        // trophy's real name never reaches either the alt text or the heading.
        if (t.IsMystery && !t.Earned) return L["Trophies_MysteryName"];
        // NameDe is used only for a German culture and when it is not blank. Otherwise the code
        // falls back to Name, and then to an empty string if Name is null.
        return IsGerman && !string.IsNullOrWhiteSpace(t.NameDe) ? t.NameDe! : t.Name ?? string.Empty;
    }

    private string? DisplayDescription(TrophyDto t)
    {
        // A null description still leaves DescriptionDe unused for masked tiles. RenderTile also
        // skips the description element entirely for those tiles.
        if (t.IsMystery && !t.Earned) return null; // mystery tile never shows its description body at all.
        return IsGerman && !string.IsNullOrWhiteSpace(t.DescriptionDe) ? t.DescriptionDe : t.Description;
    }

    /// <summary>
    /// The resource key is built from the enum member name, so a new category needs a matching
    /// Trophies_Category_ entry.
    /// </summary>
    private string CategoryLabel(TrophyCategory category) => L[$"Trophies_Category_{category}"];
    private string RarityLabel(TrophyRarity rarity) => L[$"Trophies_Rarity_{rarity}"];
    /// <summary>
    /// Lowercases the rarity name into a modifier class that RenderTile appends to the tile's class
    /// list.
    /// </summary>
    private string RarityClass(TrophyRarity rarity) => $"trophies-page__tile--{rarity.ToString().ToLowerInvariant()}";
}
