/*
 * Edits one audience filter group as a Blazor form, building its render tree by hand instead of
 * from markup. OnParametersSet copies the incoming DTO into private edit fields, with strings for
 * text, select and catalog-id inputs and nullable values for dates and numbers. Each input's
 * change handler writes one edit field and then calls EmitAsync. EmitAsync rebuilds a whole new
 * DTO from all edit fields, stores it in Value, and raises ValueChanged and then OnChanged. Every
 * render helper opens its own region, so its inner sequence numbers restart at zero and can repeat
 * safely.
 */
using System.Globalization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Campaigns;

namespace GarreLor.App.Shared.Pages.Management.Campaigns.Components;

public class AudienceGroupFields : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element this component renders, including option
    /// elements, so the component's scoped style rules match them; any new element needs it too.
    /// </summary>
    private const string ScopeAttribute = "b-eck8lk0l74";

    /// <summary>
    /// Replaced by EmitAsync with a freshly built DTO on every edit. OnParametersSet reads it to
    /// refill the edit fields, and BuildGroup reads FavoriteCategoryId and OrGroups from it. A null
    /// Value is treated as an empty DTO.
    /// </summary>
    [Parameter] public AudienceDefinitionDto Value { get; set; } = new();
    /// <summary>
    /// Awaited before OnChanged, which lets a parent bind Value two ways and also react to each
    /// change.
    /// </summary>
    [Parameter] public EventCallback<AudienceDefinitionDto> ValueChanged { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Each item's Id becomes a select option value as a string. ParseCatalogId turns it back into
    /// an int when the group is rebuilt.
    /// </summary>
    [Parameter] public IReadOnlyList<CatalogItemDto> ProfessionGroups { get; set; } = Array.Empty<CatalogItemDto>();
    [Parameter] public IReadOnlyList<CatalogItemDto> MusicGenres { get; set; } = Array.Empty<CatalogItemDto>();
    [Parameter] public IReadOnlyList<CatalogItemDto> Hobbies { get; set; } = Array.Empty<CatalogItemDto>();
    /// <summary>
    /// Option text comes from DisplayName with the current UI language, not from a Name property.
    /// </summary>
    [Parameter] public IReadOnlyList<CategoryDto> Categories { get; set; } = Array.Empty<CategoryDto>();

    /// <summary>
    /// Resolves labels, option texts and the "Any" placeholders. Localized also builds keys by
    /// joining a prefix and a value.
    /// </summary>
    [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = default!;

    // ---- UI-edit-state (string-typed mirrors of the nullable DTO fields) ----

    // Locale
    private string _segLocale = "";

    // Demographics strings
    private string _segGender = "";
    private string _segMaritalStatus = "";
    private string _segCountry = "";
    private string _segCity = "";

    // Catalog FK strings (int values as strings, "" = none)
    private string _segProfessionGroupId = "";
    private string _segMusicGenreId = "";
    private string _segHobbyCategoryId = "";
    private string _segAffinityCategoryId = "";

    // Primitive value-type mirrors
    private bool _segWriterOnly;
    private bool _segPremiumOnly;
    private bool _segNewsletterOnly;
    private DateTime? _segSignedUpAfter;
    private DateTime? _segSignedUpBefore;
    private int? _segMinAge;
    private int? _segMaxAge;
    private double? _segMinAffinityScore;
    private int? _segMinStoryCount;
    private int? _segMinFollowerCount;
    private int? _segExcludeAfterIgnoredPrompts;
    private int? _segIgnoredPromptCoolOffDays;

    /// <summary>
    /// The two-letter code of the current UI culture, for example "de" under de-DE. It is read
    /// again on every render.
    /// </summary>
    private static string CurrentLanguage
        => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    // ---- markup ----

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each helper call takes one outer sequence number because the helper opens a region.
        // OpenRow takes three because it writes directly into this sequence space.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "audience-group-fields");
        builder.AddAttribute(2, ScopeAttribute);

        // The locale choices are fixed here. The empty "Any" option maps to a null Locale.
        RenderSelectField(builder, 3, "Segment_Locale", "audience-group-locale", _segLocale, v => _segLocale = v, "Segment_Locale_Any",
            new[] { ("en", L["Lang_En"].Value), ("de", L["Lang_De"].Value) });
        builder.AddMarkupContent(4, "\n");

        RenderCheckbox(builder, 5, "Segment_WriterOnly", "audience-group-writer", _segWriterOnly, v => _segWriterOnly = v);
        builder.AddMarkupContent(6, "\n");
        RenderCheckbox(builder, 7, "Segment_PremiumOnly", "audience-group-premium", _segPremiumOnly, v => _segPremiumOnly = v);
        builder.AddMarkupContent(8, "\n");
        RenderCheckbox(builder, 9, "Segment_NewsletterOnly", "audience-group-newsletter", _segNewsletterOnly, v => _segNewsletterOnly = v);
        builder.AddMarkupContent(10, "\n");

        // OpenRow uses 11, 12 and 13, so the next field starts at 14. The CloseElement below
        // closes this row's div.
        OpenRow(builder, 11);
        RenderDateField(builder, 14, "Segment_SignedUpAfter", "audience-group-after", _segSignedUpAfter, v => _segSignedUpAfter = v);
        builder.AddMarkupContent(15, "\n");
        RenderDateField(builder, 16, "Segment_SignedUpBefore", "audience-group-before", _segSignedUpBefore, v => _segSignedUpBefore = v);
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n");

        // Demographics
        RenderHeading(builder, 18, "Segment_DemographicsHeading");
        builder.AddMarkupContent(19, "\n");
        OpenRow(builder, 20);
        // The stored value is the raw suffix, for example "Female", and its label comes from the
        // key "Segment_Gender_Female". So Gender in the DTO holds the unlocalized suffix.
        RenderSelectField(builder, 23, "Segment_Gender", "audience-group-gender", _segGender, v => _segGender = v, "Segment_Gender_Any",
            Localized("Segment_Gender_", "Female", "Male", "NonBinary", "PreferNotToSay"));
        builder.AddMarkupContent(24, "\n");
        RenderSelectField(builder, 25, "Segment_MaritalStatus", "audience-group-marital", _segMaritalStatus, v => _segMaritalStatus = v, "Segment_MaritalStatus_Any",
            Localized("Segment_MaritalStatus_", "Single", "InARelationship", "Engaged", "Married", "InACivilPartnership",
                "Separated", "Divorced", "Widowed", "ItsComplicated", "PreferNotToSay"));
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n");

        OpenRow(builder, 27);
        RenderTextField(builder, 30, "Segment_Country", "audience-group-country", _segCountry, v => _segCountry = v);
        builder.AddMarkupContent(31, "\n");
        RenderTextField(builder, 32, "Segment_City", "audience-group-city", _segCity, v => _segCity = v);
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n");

        OpenRow(builder, 34);
        RenderNumberField(builder, 37, "Segment_MinAge", "audience-group-min-age", _segMinAge, v => _segMinAge = v);
        builder.AddMarkupContent(38, "\n");
        RenderNumberField(builder, 39, "Segment_MaxAge", "audience-group-max-age", _segMaxAge, v => _segMaxAge = v);
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n");

        // Interests
        RenderHeading(builder, 41, "Segment_InterestsHeading");
        builder.AddMarkupContent(42, "\n");
        // Ids are stringified the same way OnParametersSet stringifies the DTO's ids, so the
        // select shows the stored choice when the form reopens.
        RenderSelectField(builder, 43, "Segment_Profession", "audience-group-profession", _segProfessionGroupId, v => _segProfessionGroupId = v, "Segment_Profession_Any",
            ProfessionGroups.Select(p => (p.Id.ToString(), p.Name)));
        builder.AddMarkupContent(44, "\n");
        RenderSelectField(builder, 45, "Segment_MusicGenre", "audience-group-music", _segMusicGenreId, v => _segMusicGenreId = v, "Segment_MusicGenre_Any",
            MusicGenres.Select(m => (m.Id.ToString(), m.Name)));
        builder.AddMarkupContent(46, "\n");
        RenderSelectField(builder, 47, "Segment_Hobby", "audience-group-hobby", _segHobbyCategoryId, v => _segHobbyCategoryId = v, "Segment_Hobby_Any",
            Hobbies.Select(h => (h.Id.ToString(), h.Name)));
        builder.AddMarkupContent(48, "\n");

        OpenRow(builder, 49);
        RenderSelectField(builder, 52, "Segment_AffinityCategory", "audience-group-affinity-category", _segAffinityCategoryId, v => _segAffinityCategoryId = v, "Segment_AffinityCategory_Any",
            Categories.Select(c => (c.Id.ToString(), c.DisplayName(CurrentLanguage))));
        builder.AddMarkupContent(53, "\n");
        // Step "0.1" lets the browser accept fractional scores. The other number fields pass no
        // step.
        RenderNumberField(builder, 54, "Segment_MinAffinityScore", "audience-group-min-affinity", _segMinAffinityScore, v => _segMinAffinityScore = v, "0.1");
        builder.CloseElement();
        builder.AddMarkupContent(55, "\n");

        // Activity
        RenderHeading(builder, 56, "Segment_ActivityHeading");
        builder.AddMarkupContent(57, "\n");
        OpenRow(builder, 58);
        RenderNumberField(builder, 61, "Segment_MinStoryCount", "audience-group-min-stories", _segMinStoryCount, v => _segMinStoryCount = v);
        builder.AddMarkupContent(62, "\n");
        RenderNumberField(builder, 63, "Segment_MinFollowerCount", "audience-group-min-followers", _segMinFollowerCount, v => _segMinFollowerCount = v);
        builder.CloseElement();
        builder.AddMarkupContent(64, "\n");

        // Prompt engagement
        RenderHeading(builder, 65, "Segment_PromptEngagementHeading");
        builder.AddMarkupContent(66, "\n");
        OpenRow(builder, 67);
        RenderNumberField(builder, 70, "Segment_ExcludeAfterIgnoredPrompts", "audience-group-ignored-prompt-streak", _segExcludeAfterIgnoredPrompts, v => _segExcludeAfterIgnoredPrompts = v);
        builder.AddMarkupContent(71, "\n");
        RenderNumberField(builder, 72, "Segment_IgnoredPromptCoolOffDays", "audience-group-ignored-prompt-cooloff", _segIgnoredPromptCoolOffDays, v => _segIgnoredPromptCoolOffDays = v);
        builder.CloseElement();

        // Closes the root div opened at the top of the method.
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence, sequence + 1 and sequence + 2 in the caller's own numbering, because no
    /// region is opened. The caller must close the div and continue from sequence + 3 or higher.
    /// </summary>
    private static void OpenRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "audience-group-fields__row");
        builder.AddAttribute(sequence + 2, ScopeAttribute);
    }

    private void RenderHeading(RenderTreeBuilder builder, int sequence, string key)
    {
        // The region gives the heading its own sequence space, so its literal numbers 0 to 3
        // cannot clash with the caller's.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h4");
        builder.AddAttribute(1, "class", "audience-group-fields__subgroup-title");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, L[key].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    // Opens the field label and writes its caption; uses sequence numbers 0-7 of the current region.
    private void OpenField(RenderTreeBuilder builder, string labelKey)
    {
        // The label wraps both caption and control, so clicking the caption focuses the control.
        // Callers must add their control starting at sequence 8 and then close this label.
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "audience-group-fields__field");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "audience-group-fields__label");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddContent(6, L[labelKey].Value);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n");
    }

    private void RenderCheckbox(RenderTreeBuilder builder, int sequence, string labelKey, string testId, bool value, Action<bool> assign)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "audience-group-fields__check");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "checkbox");
        builder.AddAttribute(5, "data-testid", testId);
        // Formats the bool for the checked attribute. The binder below parses the browser's
        // checked state back into a bool.
        builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
        // Does by hand what @bind generates. It parses the event value, stores it through assign,
        // and then calls EmitAsync, so the DTO is rebuilt after the field changes.
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, async (bool newValue) =>
        {
            assign(newValue);
            await EmitAsync();
        }, value));
        // Marks the onchange handler as updating "checked", as @bind-generated code does, so the
        // renderer keeps the browser's checkbox state in step with the field.
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(8, ScopeAttribute);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, ScopeAttribute);
        builder.AddContent(12, L[labelKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderSelectField(RenderTreeBuilder builder, int sequence, string labelKey, string testId, string value,
        Action<string> assign, string anyKey, IEnumerable<(string Value, string Text)> options)
    {
        builder.OpenRegion(sequence);
        OpenField(builder, labelKey);
        builder.OpenElement(8, "select");
        builder.AddAttribute(9, "class", "os-input");
        builder.AddAttribute(10, "data-testid", testId);
        // An empty string selects the leading "Any" option, because that option's value is "".
        builder.AddAttribute(11, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, async (string? newValue) =>
        {
            // Choosing "Any" delivers "", and BuildGroup turns that into null.
            assign(newValue!);
            await EmitAsync();
        }, value));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(13, ScopeAttribute);
        // The "Any" option is always first, with value "".
        RenderOption(builder, 14, "", L[anyKey].Value);
        foreach (var option in options)
        {
            // Every option uses sequence 15 inside the loop. This is allowed because each
            // RenderOption call opens its own region.
            RenderOption(builder, 15, option.Value, option.Text);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderOption(RenderTreeBuilder builder, int sequence, string value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "option");
        builder.AddAttribute(1, "value", value);
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// For example, prefix "Segment_Gender_" with "Male" yields ("Male", the text for
    /// "Segment_Gender_Male"). The sequence is lazy, so lookups run only when the select enumerates
    /// it during render.
    /// </summary>
    private IEnumerable<(string Value, string Text)> Localized(string keyPrefix, params string[] values)
        => values.Select(v => (v, L[keyPrefix + v].Value));

    private void RenderTextField(RenderTreeBuilder builder, int sequence, string labelKey, string testId, string value, Action<string> assign)
    {
        builder.OpenRegion(sequence);
        OpenField(builder, labelKey);
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "class", "os-input");
        builder.AddAttribute(10, "data-testid", testId);
        builder.AddAttribute(11, "value", BindConverter.FormatValue(value));
        // The DOM change event fires when the text is committed, such as on blur or Enter, not on
        // every keystroke. So EmitAsync runs once per committed edit.
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, async (string? newValue) =>
        {
            assign(newValue!);
            await EmitAsync();
        }, value));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(13, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderDateField(RenderTreeBuilder builder, int sequence, string labelKey, string testId, DateTime? value, Action<DateTime?> assign)
    {
        builder.OpenRegion(sequence);
        OpenField(builder, labelKey);
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "date");
        builder.AddAttribute(10, "class", "os-input");
        builder.AddAttribute(11, "data-testid", testId);
        // HTML date inputs exchange values as yyyy-MM-dd. The invariant culture keeps formatting
        // and parsing independent of the user's culture. A cleared input binds back as null.
        builder.AddAttribute(12, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, async (DateTime? newValue) =>
        {
            assign(newValue);
            await EmitAsync();
        }, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(14, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Used with int? and double? edit fields. The invariant culture makes decimals use '.', so a
    /// score of 0.5 renders as "0.5" even under a culture whose decimal separator is a comma. An
    /// emptied nullable input binds back as null.
    /// </summary>
    private void RenderNumberField<T>(RenderTreeBuilder builder, int sequence, string labelKey, string testId, T value, Action<T> assign, string? step = null)
    {
        builder.OpenRegion(sequence);
        OpenField(builder, labelKey);
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "number");
        // Sets the browser's lower bound for the input's spinner and validation.
        builder.AddAttribute(10, "min", "0");
        builder.AddAttribute(11, "step", step);
        builder.AddAttribute(12, "class", "os-input");
        builder.AddAttribute(13, "data-testid", testId);
        builder.AddAttribute(14, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        // CreateBinder is chosen by T, so the same method parses both integer and fractional
        // inputs.
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, async (T newValue) =>
        {
            assign(newValue);
            await EmitAsync();
        }, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(16, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // ---- parameter → local-state sync (edit-form re-open) ----

    protected override void OnParametersSet()
    {
        // Runs whenever the parent supplies parameters, overwriting every edit field. After
        // EmitAsync, a bound parent passes back the DTO just built, so the fields refill with the
        // same values. A null Value resets them all.
        var d = Value ?? new AudienceDefinitionDto();

        // Locale
        _segLocale = d.Locale ?? "";

        // Primitive bools
        _segWriterOnly = d.WriterOnly ?? false;
        _segPremiumOnly = d.PremiumOnly ?? false;
        _segNewsletterOnly = d.NewsletterOptedIn ?? false;

        // Nullable DateTime
        _segSignedUpAfter = d.SignedUpAfter;
        _segSignedUpBefore = d.SignedUpBefore;

        // Demographics strings
        _segGender = d.Gender ?? "";
        _segMaritalStatus = d.MaritalStatus ?? "";
        _segCountry = d.Country ?? "";
        _segCity = d.City ?? "";

        // Primitive int? mirrors
        _segMinAge = d.MinAge;
        _segMaxAge = d.MaxAge;

        // int? → string ("" = none / cleared)
        _segProfessionGroupId = d.ProfessionGroupId?.ToString() ?? "";
        _segMusicGenreId = d.MusicGenreId?.ToString() ?? "";
        _segHobbyCategoryId = d.HobbyCategoryId?.ToString() ?? "";
        _segAffinityCategoryId = d.AffinityCategoryId?.ToString() ?? "";

        // Affinity / stats / engagement primitives
        _segMinAffinityScore = d.MinAffinityScore;
        _segMinStoryCount = d.MinStoryCount;
        _segMinFollowerCount = d.MinFollowerCount;
        _segExcludeAfterIgnoredPrompts = d.ExcludeAfterIgnoredPrompts;
        _segIgnoredPromptCoolOffDays = d.IgnoredPromptCoolOffDays;
    }

    // ---- helpers ----

    private static int? ParseCatalogId(string? value)
        => !string.IsNullOrWhiteSpace(value) && int.TryParse(value, out var id) ? id : null;

    /// <summary>
    /// Rebuilds the per-group <see cref="AudienceDefinitionDto"/> from the UI-edit-state primitive fields.
    /// The child-level <c>OrGroups</c> and <c>FavoriteCategoryId</c> are preserved unchanged from the incoming value.
    /// </summary>
    private AudienceDefinitionDto BuildGroup()
    {
        // Blank strings become null and unchecked boxes become null. Country and City are trimmed,
        // so " DE " becomes "DE" and "   " becomes null. Select-backed strings are not trimmed
        // because their values come from fixed options.
        var group = new AudienceDefinitionDto
        {
            Locale = string.IsNullOrWhiteSpace(_segLocale) ? null : _segLocale,
            WriterOnly = _segWriterOnly ? true : null,
            PremiumOnly = _segPremiumOnly ? true : null,
            NewsletterOptedIn = _segNewsletterOnly ? true : null,
            SignedUpAfter = _segSignedUpAfter,
            SignedUpBefore = _segSignedUpBefore,
            Gender = string.IsNullOrWhiteSpace(_segGender) ? null : _segGender,
            MaritalStatus = string.IsNullOrWhiteSpace(_segMaritalStatus) ? null : _segMaritalStatus,
            Country = string.IsNullOrWhiteSpace(_segCountry) ? null : _segCountry.Trim(),
            City = string.IsNullOrWhiteSpace(_segCity) ? null : _segCity.Trim(),
            MinAge = _segMinAge,
            MaxAge = _segMaxAge,
            ProfessionGroupId = ParseCatalogId(_segProfessionGroupId),
            MusicGenreId = ParseCatalogId(_segMusicGenreId),
            HobbyCategoryId = ParseCatalogId(_segHobbyCategoryId),
            AffinityCategoryId = ParseCatalogId(_segAffinityCategoryId),
            MinAffinityScore = _segMinAffinityScore,
            MinStoryCount = _segMinStoryCount,
            MinFollowerCount = _segMinFollowerCount,
            ExcludeAfterIgnoredPrompts = _segExcludeAfterIgnoredPrompts,
            IgnoredPromptCoolOffDays = _segIgnoredPromptCoolOffDays,
            // Preserved from the incoming Value
            FavoriteCategoryId = Value?.FavoriteCategoryId,
            OrGroups = Value?.OrGroups
        };
        return group;
    }

    private async Task EmitAsync()
    {
        // Value is set locally first, so this component keeps the edit even when the parent does
        // not bind. A new DTO instance is created on every edit, never a mutated one.
        Value = BuildGroup();
        // Awaited before OnChanged, so a bound parent has stored the new value before its
        // OnChanged handler runs. Callbacks with no handler assigned complete without doing
        // anything.
        await ValueChanged.InvokeAsync(Value);
        await OnChanged.InvokeAsync();
    }
}
