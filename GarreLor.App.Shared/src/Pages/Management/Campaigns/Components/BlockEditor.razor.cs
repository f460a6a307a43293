using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Campaigns;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Campaigns;

namespace GarreLor.App.Shared.Pages.Management.Campaigns.Components;

/// <summary>
/// The newsletter block editor. Lets a campaign composer assemble a
/// newsletter from a vertical list of typed blocks —
/// heading, text, button, image, storyCard, divider, spacer — add,
/// edit, reorder, duplicate, collapse and delete them. Two-way bound to a
/// <see cref="CampaignContent"/> value via <see cref="Value"/> +
/// <see cref="ValueChanged"/>.
/// </summary>
public partial class BlockEditor : ComponentBase, IAsyncDisposable
{
    private DotNetObjectReference<BlockEditor> _selfRef = null!;

    /// <summary>
    /// 5 × 1024 × 1024 bytes, which is 5 MiB.
    /// </summary>
    private const long MaxImageBytes = 5242880L;

    private static readonly string[] s_allowedImageTypes = { "image/png", "image/jpeg", "image/webp" };

    private readonly string _canvasId = $"campaign-canvas-{Guid.NewGuid():N}";
    private readonly Dictionary<int, RichTextEditor> _textEditorRefs = new();
    private readonly HashSet<int> _collapsed = new();
    private readonly Dictionary<int, string?> _imageErrors = new();
    private int _uploadingIndex = -1;

    private bool _linkPickerOpen;
    private int _linkTargetIndex = -1;
    private BlockField _linkTargetField;

    private ElementReference _storyDialogRef;
    private bool _storyPickerOpen;
    private bool _storyModalOpen;
    private bool _storySearching;
    private bool _storySearched;
    private int _storyTargetIndex = -1;
    private string _storyQuery = "";
    private List<StoryDto> _storyResults = new();

    [Parameter]
    public CampaignContent Value { get; set; } = CampaignContent.Empty;

    [Parameter]
    public EventCallback<CampaignContent> ValueChanged { get; set; }

    [Inject]
    private IGarreLorApiClient Api { get; set; } = null!;

    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<CampaignsResource> L { get; set; } = null!;

    [Inject]
    private Microsoft.Extensions.Logging.ILogger<BlockEditor> Logger { get; set; } = null!;

    /// <summary>Source of truth for blocks — always normalized off <see cref="Value"/>.</summary>
    private readonly List<CampaignBlock> _blocks = new();

    protected override void OnParametersSet()
    {
        // Records compare by value, so a parent echoing back the same content leaves the working
        // list untouched. Only a real outside change replaces it, which also leaves collapsed
        // flags and editor refs keyed to the current indices.
        if (!StructurallyEqual(Value?.Blocks, _blocks))
        {
            _blocks.Clear();
            if (Value?.Blocks is not null)
            {
                _blocks.AddRange(Value.Blocks);
            }
        }
    }

    /// <summary>
    /// Does the incoming value match current blocks? Compares block by
    /// block with value equality.
    /// </summary>
    private static bool StructurallyEqual(
        IReadOnlyList<CampaignBlock>? incoming,
        List<CampaignBlock> current)
    {
        // A null incoming list matches only an empty working list, so a parent with no blocks
        // leaves an already-empty editor untouched.
        if (incoming is null)
        {
            return current.Count == 0;
        }
        if (incoming.Count != current.Count)
        {
            return false;
        }
        for (int i = 0; i < incoming.Count; i++)
        {
            if (!Equals(incoming[i], current[i]))
            {
                return false;
            }
        }
        return true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The wiring is retried on every render until the (conditional)
        // canvas exists to wire.
        _selfRef ??= DotNetObjectReference.Create(this);
        try
        {
            // init is called after every render because the canvas div is replaced when the list
            // switches between empty and non-empty, and the new element needs wiring again.
            await JS.InvokeVoidAsync(
                "garrelorCampaignEditor.init", _canvasId, _selfRef);
        }
        catch (JSException ex)
        {
            // JS unavailable (e.g. prerender) — drag-to-reorder just
            // won't attach; composing in order still works.
            Logger.LogWarning(ex, "BlockEditor: DnD init failed.");
        }

        // The native dialog can only be shown after its content has rendered, so the open flag set
        // by OpenStoryPicker is acted on here. _storyModalOpen tracks what the browser actually
        // has open, so show is sent once.
        if (_storyPickerOpen && !_storyModalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _storyDialogRef);
                // The flag is set only when show succeeded. A failed call is retried on the next
                // render.
                _storyModalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "BlockEditor: story dialog show failed.");
            }
        }
        else if (!_storyPickerOpen && _storyModalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _storyDialogRef);
            }
            catch (JSException)
            {
                // Environment gone — nothing to restore focus into.
            }

            // The flag is cleared even if close threw, so a lost JS environment does not leave the
            // component thinking the modal is open.
            _storyModalOpen = false;
        }
    }

    /// <summary>
    /// Drag-and-drop hook: move the block at <paramref name="from"/> to
    /// <paramref name="to"/>.
    /// </summary>
    [JSInvokable]
    public Task OnReorder(int from, int to)
    {
        Move(from, to);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Drag-and-drop hook (from the palette): insert a new
    /// <paramref name="type"/> block at <paramref name="index"/>.
    /// Unknown types are ignored.
    /// </summary>
    [JSInvokable]
    public Task OnInsert(string type, int index)
    {
        if (string.IsNullOrEmpty(type) || !IsKnownType(type))
        {
            return Task.CompletedTask;
        }

        // Drop positions from JS are clamped. For example, index 9 with 4 blocks appends at 4, and
        // -1 inserts at 0.
        int insertAt = Math.Clamp(index, 0, _blocks.Count);
        _blocks.Insert(insertAt, NewDefault(type));
        ShiftCollapsedForInsert(insertAt);
        EmitAsync();
        return Task.CompletedTask;
    }

    private static bool IsKnownType(string type) => type is
        "heading" or "divider" or "text" or
        "button" or "spacer" or "image" or
        "storyCard";

    /// <summary>Append a new default block of the given type.</summary>
    private void AddBlock(string type)
    {
        _blocks.Add(NewDefault(type));
        EmitAsync();
    }

    /// <summary>The default block for <paramref name="type"/>.</summary>
    private static CampaignBlock NewDefault(string type) => type switch
    {
        "heading" => new CampaignBlock { Type = type, Text = "", Level = 2 },
        "text" => new CampaignBlock { Type = type, Html = "" },
        "button" => new CampaignBlock { Type = type, Label = "", Url = "", Align = "center" },
        "image" => new CampaignBlock { Type = type, ImageUrl = "", Alt = "", Href = "" },
        "storyCard" => new CampaignBlock { Type = type },
        "divider" => new CampaignBlock { Type = type },
        "spacer" => new CampaignBlock { Type = type, Size = 24 },
        // Unknown type: keep it but make no strong claim.
        _ => new CampaignBlock { Type = type },
    };

    private void Delete(int index)
    {
        if (index < 0 || index >= _blocks.Count)
        {
            return;
        }
        _blocks.RemoveAt(index);
        ShiftCollapsedForDelete(index);
        _imageErrors.Remove(index);
        EmitAsync();
    }

    private void Move(int from, int to)
    {
        if (from < 0 || from >= _blocks.Count) return;
        // Out-of-range or no-op moves return before anything is emitted. This covers the ▲ on the
        // first block and ▼ on the last.
        if (to < 0 || to >= _blocks.Count || from == to) return;
        CampaignBlock moved = _blocks[from];
        _blocks.RemoveAt(from);
        _blocks.Insert(to, moved);
        ShiftCollapsedForMove(from, to);
        EmitAsync();
    }

    /// <summary>
    /// Duplicate the block at <paramref name="index"/> as a copy placed
    /// directly after it.
    /// </summary>
    private void Duplicate(int index)
    {
        if (index < 0 || index >= _blocks.Count)
        {
            return;
        }
        int at = index + 1;
        // An empty with makes a shallow record copy. Reference-typed members are shared with the
        // original; string fields, once replaced through with, stay independent.
        CampaignBlock copy = _blocks[index] with { };
        _blocks.Insert(at, copy);
        // Only indices at or after index+1 shift, so the original block keeps its flag. The copy
        // then takes the same collapsed state below.
        ShiftCollapsedForInsert(at);
        if (_collapsed.Contains(index))
        {
            _collapsed.Add(at);
        }
        EmitAsync();
    }

    // ── Collapsed state (collapse/expand block body) ──

    /// <summary>Is the block at <paramref name="index"/> collapsed? (absent = expanded)</summary>
    private bool IsCollapsed(int index) => _collapsed.Contains(index);

    /// <summary>Flip a block's collapsed flag (expand ↔ collapse) — local UI state, never emitted.</summary>
    private void ToggleCollapsed(int index)
    {
        if (!_collapsed.Remove(index))
        {
            _collapsed.Add(index);
        }
        StateHasChanged();
    }

    /// <summary>Split point: indices at/after it shift up by one (block inserted at index).</summary>
    private void ShiftCollapsedForInsert(int at)
    {
        if (_collapsed.Count == 0) return;
        // Indices are shifted highest first. In ascending order, moving 2 to 3 would collide with
        // an existing 3, and then removing 3 would drop the flag that was just moved.
        foreach (int i in _collapsed.Where(i => i >= at).OrderByDescending(i => i).ToList())
        {
            _collapsed.Remove(i);
            _collapsed.Add(i + 1);
        }
    }

    /// <summary>Close the gap at <paramref name="at"/>: indices after it shift down by one (block removed).</summary>
    private void ShiftCollapsedForDelete(int at)
    {
        if (_collapsed.Count == 0) return;
        // The deleted block's own flag goes first, so the block that slides into its slot does not
        // inherit the collapsed state.
        _collapsed.Remove(at);
        // The mirror of the insert shift. Lowest first means each i-1 slot is already vacated,
        // starting from the removed index, before anything moves into it.
        foreach (int i in _collapsed.Where(i => i > at).OrderBy(i => i).ToList())
        {
            _collapsed.Remove(i);
            _collapsed.Add(i - 1);
        }
    }

    /// <summary>The move(from→to) permutation applied to each collapsed index, moved block included.</summary>
    private void ShiftCollapsedForMove(int from, int to)
    {
        if (_collapsed.Count == 0) return;
        bool fromWasCollapsed = _collapsed.Contains(from);
        var shifted = new HashSet<int>();
        foreach (int i in _collapsed)
        {
            // The moved block's own index is skipped here. Put through the shift it could land on
            // a slot another index already claims, so its flag is re-added directly at the target.
            if (i == from) continue; // follows the moved block, below
            int ni = i;
            if (i > from) ni--;
            // Worked example for from=1, to=3: index 2 first drops to 1 and stays below 3, so it
            // ends at 1. Index 4 drops to 3, then climbs back to 4 because it is at or past the
            // slot the moved block takes. The moved block itself is added at 3 below.
            if (ni >= to) ni++;
            shifted.Add(ni);
        }
        if (fromWasCollapsed)
        {
            shifted.Add(to);
        }
        _collapsed.Clear();
        foreach (int i in shifted) _collapsed.Add(i);
    }

    /// <summary>
    /// One-line preview for a collapsed block's summary strip: the heading's
    /// text, the text block's tags stripped, the button's label, the image's
    /// alt (or URL), the selected story's title, the spacer's height in px.
    /// Empty values fall back to <c>Block_Summary_Empty</c>; anything over 60
    /// chars gets an ellipsis.
    /// </summary>
    private string BlockSummary(CampaignBlock block)
    {
        return block.Type switch
        {
            "heading" => Summarize(block.Text),
            "text" => Summarize(StripTags(block.Html)),
            "button" => Summarize(block.Label),
            "image" => Summarize(block.Alt ?? block.ImageUrl),
            "storyCard" => Summarize(block.Title),
            "spacer" => $"{block.Size ?? 24}px",
            _ => "",
        };
    }

    private string Summarize(string? text)
    {
        string normalized = (text ?? "").Trim();
        if (normalized.Length == 0)
        {
            return L["Block_Summary_Empty"];
        }
        // Text of 61 or more characters is cut to its first 60 plus "…", giving 61 characters
        // shown.
        return normalized.Length <= 60 ? normalized : normalized[..60] + "…";
    }

    private static string StripTags(string? html)
    {
        // Tags become spaces so adjacent blocks don't fuse. "<p>a</p><p>b</p>" gives " a  b ", and
        // Summarize then trims it to "a  b".
        return string.IsNullOrEmpty(html)
            ? ""
            : System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " ");
    }

    // ── Image upload ──

    /// <summary>
    /// Handle an InputFile selection for the image block at
    /// <paramref name="index"/>: check size and content type (webp/png/jpeg),
    /// upload the image, and on success store it as the block's
    /// <c>ImageUrl</c>. Oversized/bad-type files show a localized
    /// inline error before any upload.
    /// </summary>
    private async Task HandleImageSelectedAsync(int index, InputFileChangeEventArgs e)
    {
        // Only one upload runs at a time across all image blocks. A second selection while
        // _uploadingIndex >= 0 is dropped silently.
        if (index < 0 || index >= _blocks.Count || _uploadingIndex >= 0)
        {
            return;
        }
        var file = e.File;
        // Any previous error for this block is cleared up front, including when the picker returns
        // no file.
        _imageErrors[index] = null;
        if (file is null)
        {
            return;
        }

        if (file.Size > MaxImageBytes)
        {
            _imageErrors[index] = L["Block_Image_TooLarge"];
            StateHasChanged();
            return;
        }
        // The content type is matched case-insensitively against the same three types the input's
        // accept attribute lists. accept only filters the picker and does not enforce them.
        if (!s_allowedImageTypes.Contains(file.ContentType, StringComparer.OrdinalIgnoreCase))
        {
            _imageErrors[index] = L["Block_Image_BadType"];
            StateHasChanged();
            return;
        }

        _uploadingIndex = index;
        StateHasChanged();
        try
        {
            bool loggedIn = AuthState.IsLoggedIn;
            // The same 5 MiB cap is passed to the stream, so reading more than that throws. This
            // is caught below as an upload failure even if the reported Size was smaller.
            await using var stream = file.OpenReadStream(MaxImageBytes);
            CampaignImageUploadDto? result =
                await Api.UploadCampaignImageAsync(
                    stream, file.Name, file.ContentType);
            // An upload result without a URL counts as a failure, and ImageUrl is left unchanged.
            if (result is null || string.IsNullOrEmpty(result.Url))
            {
                _imageErrors[index] = L["Block_Image_UploadFailed"];
                return;
            }
            Update(index, b => b with { ImageUrl = result.Url });
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "BlockEditor: image upload failed.");
            _imageErrors[index] = L["Block_Image_UploadFailed"];
        }
        finally
        {
            // Cleared in finally so a thrown upload re-enables the button and allows another
            // attempt.
            _uploadingIndex = -1;
            StateHasChanged();
        }
    }

    private void Update(int index, Func<CampaignBlock, CampaignBlock> mutate)
    {
        if (index < 0 || index >= _blocks.Count)
        {
            return;
        }
        _blocks[index] = mutate(_blocks[index]);
        EmitAsync();
    }

    /// <summary>Normalize the working list and push it to the bound value.</summary>
    private async Task EmitAsync()
    {
        // Content is always emitted with version 1 and a fresh copy of the list, so later edits to
        // _blocks never mutate the instance the parent holds.
        var content = new CampaignContent(
            1, _blocks.ToList());
        // Value is set locally before notifying, so the parameter round-trip matches _blocks in
        // OnParametersSet and does not rebuild the list.
        Value = content;
        await ValueChanged.InvokeAsync(content);
        StateHasChanged();
    }

    private static int ParseInt(object? value, int fallback) =>
        int.TryParse(value?.ToString(), out var n) ? n : fallback;

    // ── URL insertion (text / button / image blocks) ──

    /// <summary>
    /// Open the link picker for the text block at index: the editor
    /// selection is saved first (it doesn't survive the popup's focus
    /// change), then the picked URL wraps the saved range.
    /// </summary>
    private async Task OpenLinkPicker(int index)
    {
        _linkTargetIndex = index;
        _linkTargetField = BlockField.TextLink;
        // The selection must be saved while the editor still has focus. Opening the picker moves
        // focus and loses the caret range that InsertLinkAsync later wraps.
        if (_textEditorRefs.TryGetValue(index, out var editor) && editor is not null)
        {
            await editor.SaveSelectionAsync();
        }
        _linkPickerOpen = true;
    }

    /// <summary>
    /// Open the link picker for a plain URL field (button url / image
    /// href) — no editor selection to save, the pick just fills the input.
    /// </summary>
    private void OpenFieldLinkPicker(int index, BlockField field)
    {
        _linkTargetIndex = index;
        _linkTargetField = field;
        _linkPickerOpen = true;
    }

    private void CloseLinkPicker()
    {
        _linkPickerOpen = false;
        _linkTargetIndex = -1;
        _linkTargetField = BlockField.None;
    }

    private async Task OnLinkPicked(string url)
    {
        // Capture and clear the target before any await.
        int index = _linkTargetIndex;
        BlockField field = _linkTargetField;
        CloseLinkPicker();
        if (index < 0 || index >= _blocks.Count) return;

        switch (field)
        {
            case BlockField.TextLink:
                if (_textEditorRefs.TryGetValue(index, out var editor) && editor is not null)
                {
                    await editor.InsertLinkAsync(url);
                }
                break;
            case BlockField.ButtonUrl:
                Update(index, b => b with { Url = url });
                break;
            case BlockField.ImageHref:
                Update(index, b => b with { Href = url });
                break;
        }
    }

    /// <summary>
    /// Insert a reader merge chip ({FirstName}/{LastName}/{Name}) at the
    /// text block's caret.
    /// </summary>
    private async Task InsertPlaceholderAsync(int index, string token)
    {
        if (_textEditorRefs.TryGetValue(index, out var editor) && editor is not null)
        {
            // Clicking a chip button may have taken focus, so the selection is re-saved just
            // before inserting at it.
            await editor.SaveSelectionAsync();
            await editor.InsertPlaceholderAsync(token);
        }
    }

    // ── Story picker (storyCard blocks) ──

    private void OpenStoryPicker(int index)
    {
        _storyTargetIndex = index;
        _storyPickerOpen = true;
        _storyQuery = string.Empty;
        _storyResults = new List<StoryDto>();
        _storySearched = false;
    }

    private async Task CloseStoryPickerAsync()
    {
        _storyPickerOpen = false;
        _storyTargetIndex = -1;
        if (_storyModalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _storyDialogRef);
            }
            catch (JSException)
            {
                // Environment gone — nothing to restore focus into.
            }

            _storyModalOpen = false;
        }
    }

    /// <summary>
    /// <c>&lt;dialog&gt;</c> close: Escape fires <c>close</c> and the
    /// browser closes the element itself; align the open flag so the next
    /// render doesn't fight the browser, and clear the target.
    /// </summary>
    private Task HandleStoryDialogClose()
    {
        // The browser has already closed the element on Escape, so clearing _storyModalOpen here
        // stops the next render or CloseStoryPickerAsync from sending a second close.
        _storyModalOpen = false;
        _storyPickerOpen = false;
        _storyTargetIndex = -1;
        return Task.CompletedTask;
    }

    private async Task OnStoryKeyUp(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SearchStoriesAsync();
        }
    }

    private async Task SearchStoriesAsync()
    {
        string normalized = _storyQuery.Trim();
        // Queries under 2 characters after trimming never hit the API. They show the no-results
        // hint, because _storySearched becomes true.
        if (normalized.Length < 2)
        {
            _storyResults = new List<StoryDto>();
            _storySearched = true;
            return;
        }

        bool loggedIn = AuthState.IsLoggedIn;
        _storySearching = true;
        StateHasChanged();
        try
        {
            var results = await Api.SearchStoriesAsync(normalized);
            _storyResults = results.ToList();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "BlockEditor: story search failed.");
            _storyResults = new List<StoryDto>();
        }
        finally
        {
            _storySearching = false;
            // Set in finally so a failed search also shows the no-results hint instead of the
            // blank initial list.
            _storySearched = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Bind the picked story onto the storyCard block: keep <c>storyId</c>
    /// and denormalize Slug/Title/Author/CoverUrl/Blurb onto the block.
    /// </summary>
    private async Task PickStoryAsync(StoryDto s)
    {
        int index = _storyTargetIndex;
        // The index is rechecked because blocks may have been deleted or moved while the picker
        // was open. The picker closes either way.
        if (index >= 0 && index < _blocks.Count)
        {
            _blocks[index] = _blocks[index] with
            {
                StoryId = s.Id,
                Slug = s.Slug,
                Title = s.Title,
                Author = s.AuthorName,
                CoverUrl = s.CoverUrl,
                Blurb = s.Description,
            };
            // This is awaited before closing, so the parent holds the new story before the target
            // index is cleared.
            await EmitAsync();
        }
        await CloseStoryPickerAsync();
    }

    private string KindLabel(string type) => type switch
    {
        "heading" => L["Block_Kind_Heading"],
        "text" => L["Block_Kind_Text"],
        "button" => L["Block_Kind_Button"],
        "image" => L["Block_Kind_Image"],
        "storyCard" => L["Block_Kind_StoryCard"],
        "divider" => L["Block_Kind_Divider"],
        "spacer" => L["Block_Kind_Spacer"],
        _ => type,
    };

    public async ValueTask DisposeAsync()
    {
        // Releasing the reference stops JS from calling OnReorder or OnInsert on a disposed
        // component.
        _selfRef?.Dispose();
        if (_storyModalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _storyDialogRef);
            }
            catch
            {
                // Prerender/disconnect: JS may be unavailable at teardown.
            }
        }
    }

    private enum BlockField
    {
        None = 0,
        TextLink = 1,
        ButtonUrl = 2,
        ImageHref = 3,
    }
}
