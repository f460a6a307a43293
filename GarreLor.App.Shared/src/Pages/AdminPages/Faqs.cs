/*
 * Admin page that lists FAQ rows, optionally filtered by category, and edits one draft request at
 * a time. Initialization loads the categories once and then the FAQ list. _editing holds the draft
 * and _editingId decides whether Save updates or creates. A successful Save or Delete reloads the
 * list, while a failed one sets _error instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.AdminPages;

/// <summary>Narrow CMS: list / create / edit / delete FAQ rows.</summary>
[Route("/admin/faqs")]
public partial class Faqs
{
    [Inject] private IStringLocalizer<AdminFaqsResource> L { get; set; } = default!;

    private IReadOnlyList<AdminFaqEditDto> _faqs = Array.Empty<AdminFaqEditDto>();
    private IReadOnlyList<AdminFaqCategoryEditDto> _categories = Array.Empty<AdminFaqCategoryEditDto>();
    private bool _loading = true;
    private bool _busy;
    private string? _error;
    /// <summary>
    /// Raw filter text. An empty or non-numeric value parses to no category id, so the unfiltered
    /// list is requested.
    /// </summary>
    private string _categoryFilter = "";
    /// <summary>
    /// Null while creating a new row and the row's id while editing. Save uses it to pick between
    /// update and create.
    /// </summary>
    private int? _editingId;
    private UpsertFaqRequest? _editing;

    protected override async Task OnInitializedAsync()
    {
        _ = AuthState.IsLoggedIn;
        _categories = await ApiClient.ListAdminFaqCategoriesAsync();
        await Reload();
    }

    private async Task Reload()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        // For example, "3" yields 3, while "" or "abc" yields null.
        int? categoryId = int.TryParse(_categoryFilter, out var c) ? c : (int?)null;
        _faqs = await ApiClient.ListAdminFaqsAsync(categoryId);
        _loading = false;
    }

    private void StartCreate()
    {
        _editingId = null;
        // The new draft defaults to the first loaded category, or id 0 if none loaded, and is
        // published and visible on every platform flag.
        _editing = new UpsertFaqRequest(
            faqCategoryId: _categories.FirstOrDefault()?.Id ?? 0,
            question: "",
            questionDe: null,
            answerMarkdown: "",
            answerMarkdownDe: null,
            displayOrder: 0,
            isPublished: true,
            gatingFlag: null,
            hiddenOnWeb: false,
            hiddenOnGooglePlay: false,
            hiddenOnAppleIos: false,
            hiddenOnAppleMac: false,
            hiddenOnWindows: false,
            hiddenOnNoPurchase: false,
            hiddenOnOpenAndroid: false,
            hiddenOnAmazonIap: false,
            hiddenOnSamsungIap: false);
    }

    private void StartEdit(AdminFaqEditDto f)
    {
        _editingId = f.Id;
        // Builds a fresh request from the row's values, so form edits don't alter the listed row
        // until Save reloads it.
        _editing = new UpsertFaqRequest(
            faqCategoryId: f.FaqCategoryId,
            question: f.Question,
            questionDe: f.QuestionDe,
            answerMarkdown: f.AnswerMarkdown,
            answerMarkdownDe: f.AnswerMarkdownDe,
            displayOrder: f.DisplayOrder,
            isPublished: f.IsPublished,
            gatingFlag: f.GatingFlag,
            hiddenOnWeb: f.HiddenOnWeb,
            hiddenOnGooglePlay: f.HiddenOnGooglePlay,
            hiddenOnAppleIos: f.HiddenOnAppleIos,
            hiddenOnAppleMac: f.HiddenOnAppleMac,
            hiddenOnWindows: f.HiddenOnWindows,
            hiddenOnNoPurchase: f.HiddenOnNoPurchase,
            hiddenOnOpenAndroid: f.HiddenOnOpenAndroid,
            // Carry the Amazon / Samsung IAP hide flags through the
            // round-trip too — omitting them would silently clear the
            // toggles on every save.
            hiddenOnAmazonIap: f.HiddenOnAmazonIap,
            hiddenOnSamsungIap: f.HiddenOnSamsungIap);
    }

    /// <summary>
    /// Dropping the draft here also hides the editor and clears any earlier error message.
    /// </summary>
    private void Cancel() { _editing = null; _editingId = null; _error = null; }

    private async Task Save()
    {
        if (_editing is null) return;
        // The finally block resets _busy even if an API call throws.
        _busy = true;
        _error = null;
        try
        {
            _ = AuthState.IsLoggedIn;
            // A null response from either call counts as failure.
            var ok = _editingId.HasValue
                ? await ApiClient.UpdateAdminFaqAsync(_editingId.Value, _editing) is not null
                : await ApiClient.CreateAdminFaqAsync(_editing) is not null;
            // On failure the draft and _editingId stay set, so the form remains open for another
            // try.
            if (!ok) { _error = "Save failed."; return; }
            Cancel();
            await Reload();
        }
        finally { _busy = false; }
    }

    private async Task Delete(int id)
    {
        _ = AuthState.IsLoggedIn;
        if (!await ApiClient.DeleteAdminFaqAsync(id))
        {
            _error = "Delete failed.";
            return;
        }
        await Reload();
    }

    private string CategoryName(int id)
        => _categories.FirstOrDefault(c => c.Id == id)?.Name ?? "(unknown)";
}
