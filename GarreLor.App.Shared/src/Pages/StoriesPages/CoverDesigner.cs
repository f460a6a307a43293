using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Services;
using GarreLor.CoverDesign.Model;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// The desktop cover designer: a layered canvas (background, text, shape and
/// image layers) with candidate generation, save, revision restore and a
/// per-story local draft snapshot.
/// </summary>
public partial class CoverDesigner
{
    /// <summary>Every background kind the picker offers.</summary>
    private static readonly CoverBackgroundKind[] AllBackgroundKinds =
        [CoverBackgroundKind.Generated, CoverBackgroundKind.Color,
         CoverBackgroundKind.Gradient, CoverBackgroundKind.Upload, CoverBackgroundKind.Inherited];

    /// <summary>Every text alignment the picker offers.</summary>
    private static readonly CoverTextAlign[] AllAligns =
        [CoverTextAlign.Leading, CoverTextAlign.Center, CoverTextAlign.Trailing];

    /// <summary>Every logo corner the picker offers.</summary>
    private static readonly CoverLogoCorner[] AllCorners =
        [CoverLogoCorner.TopLeft, CoverLogoCorner.TopRight, CoverLogoCorner.BottomLeft, CoverLogoCorner.BottomRight];

    /// <summary>Every shape the shapes dialog offers.</summary>
    private static readonly CoverShapeKind[] AllShapeKinds = System.Enum.GetValues<CoverShapeKind>();

    /// <summary>Image adjustment presets.</summary>
    private static readonly FilterPreset[] AllFilterPresets = Enum.GetValues<FilterPreset>();

    /// <summary>Eight resize handles per selected layer.</summary>
    private static readonly string[] AllResizeHandles = ["nw", "n", "ne", "e", "se", "s", "sw", "w"];

    /// <summary>
    /// Text layers get no north and south handles: their height follows the text.
    /// </summary>
    private static readonly string[] TextResizeHandles = ["nw", "ne", "e", "se", "sw", "w"];

    /// <summary>
    /// One undo/redo step: a copy of every editable model field at one
    /// committed edit.
    /// </summary>
    private sealed class DesignSnapshot
    {
        public required CoverBackgroundKind BgKind { get; init; }
        public required string? BgBlobName { get; init; }
        public required string BgColor { get; init; }
        public required CoverGradientType BgGradientType { get; init; }
        public required double BgGradientAngle { get; init; }
        public required List<GradientStopEdit> BgGradientStops { get; init; }
        public required bool PromptUseCategory { get; init; }
        public required bool PromptUseDescription { get; init; }
        public required string? PromptCustom { get; init; }
        public required List<LayerEdit> Layers { get; init; }
        public required CoverLogoCorner LogoCorner { get; init; }
        /// <summary>Whether the logo was hidden as of this snapshot.</summary>
        public required bool LogoHidden { get; init; }
    }

    /// <summary>
    /// The mutation surface handed to edit callbacks: each property reads and
    /// writes the owning page's fields.
    /// </summary>
    private sealed partial class EditorState
    {
        private CoverDesigner _page;

        public EditorState(CoverDesigner page) => _page = page;

        public CoverBackgroundKind BgKind { get => _page._bgKind; set => _page._bgKind = value; }
        public string? BgBlobName { get => _page._bgBlobName; set => _page._bgBlobName = value; }
    }

    /// <summary>
    /// The idle quiet period before a settled edit re-renders the preview.
    /// </summary>
    [Parameter]
    public int PreviewDebounceMs { get; set; } = 400;

    /// <summary>
    /// The shorter quiet period used by discrete controls before their re-render.
    /// </summary>
    [Parameter]
    public int DiscreteDebounceMs { get; set; } = 60;

    /// <summary>Whether the Tools column is expanded.</summary>
    private bool _toolsOpen = true;

    /// <summary>Whether the properties sheet is expanded.</summary>
    private bool _propsOpen = true;

    private CoverBackgroundKind _bgKind = CoverBackgroundKind.Color;
    private string _bgColor = "#1B1033";
    private List<GradientStopEdit> _bgGradientStops = DefaultGradientStops();
    private bool _promptUseDescription = true;
    private readonly List<LayerEdit> _layers = [];
    private CoverLogoCorner _logoCorner = CoverLogoCorner.BottomRight;
    private int _selected = -1;
    private IReadOnlyList<FontOptionDto> _fonts = [];
    private IReadOnlyList<CoverDesignRevisionDto> _revisions = [];
    private List<CoverCandidateDto> _candidates = [];
    private readonly List<DesignSnapshot> _undoStack = [];
    private readonly List<DesignSnapshot> _redoStack = [];

    /// <summary>
    /// Applies an image adjustment preset to the selected layer's filter values,
    /// without re-rendering the preview.
    /// </summary>
    private void ApplyFilterPreset(FilterPreset preset)
    {
        _ = AuthState.IsLoggedIn;

        if (SelectedLayer is null)
        {
            return;
        }

        // Capture the index now, so the edit callback applies to the layer that was selected at
        // the click, not whichever one is selected when the callback runs.
        var index = _selected;
        var (brightness, contrast, saturation, hue, blur) = PresetValues(preset);
        // The false argument makes this edit skip the preview re-render, as the summary says.
        ApplyEdit(
            s =>
            {
                var layer = s.Layers[index];
                layer.FilterBrightness = brightness;
                layer.FilterContrast = contrast;
                layer.FilterSaturation = saturation;
                layer.FilterHueDeg = hue;
                layer.FilterBlurPct = blur;
            },
            false);
    }

    /// <summary>The five filter values a named preset applies.</summary>
    private static (double Brightness, double Contrast, double Saturation, double Hue, double Blur) PresetValues(FilterPreset preset)
        => preset switch
        {
            FilterPreset.BlackAndWhite => (1.0, 1.1, 0, 0, 0),
            FilterPreset.Sepia => (1.05, 1.05, 0.3, 35, 0),
            FilterPreset.Vintage => (0.9, 0.85, 0.55, -15, 0.01),
            FilterPreset.Cool => (1.0, 1.05, 1.15, -25, 0),
            FilterPreset.Warm => (1.05, 1.0, 1.15, 20, 0),
            FilterPreset.HighContrast => (1.0, 1.6, 1.2, 0, 0),
            _ => (1.0, 1.0, 1.0, 0, 0)
        };

    /// <summary>
    /// Asks the server to start a candidate generation round, then polls for
    /// its progress.
    /// </summary>
    private async Task GenerateAsync(bool transparent)
    {
        // A click while a round is running, or with no rounds left, does nothing; the server's
        // RoundsRemaining is the only source for the count.
        if (_roundsRemaining <= 0 || _generating)
        {
            return;
        }

        _error = null;
        _previewError = false;
        _generating = true;
        await InvokeAsync(StateHasChanged);

        _ = AuthState.IsLoggedIn;

        var response = await ApiClient.GenerateDraftCoversAsync(
            Id,
            null,
            null,
            _promptUseCategory,
            string.IsNullOrWhiteSpace(_promptCustom) ? null : _promptCustom,
            _promptUseDescription,
            transparent);
        if (response is null)
        {
            _generating = false;
            _error = L["PublishCover_GenerationError"];
            _previewError = false;
            Logger.LogWarning("CoverDesigner.GenerateAsync: GenerateDraftCoversAsync returned null for draft {DraftId} (check WebBearerTokenHandler for a 401).", Id);
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Candidates are not read from this response. Only the round count is taken here, and the
        // gallery fills in from later poll ticks.
        _roundsRemaining = response.RoundsRemaining;
        // Candidates arrive through polling as each one lands.
        StartPolling();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Starts a timer that ticks <see cref="PollOnceAsync"/> until the round finishes.
    /// </summary>
    private void StartPolling()
    {
        // Dispose any earlier timer and token first, so two generation rounds never leave two
        // timers ticking.
        StopPolling();
        _pollStartedUtc = DateTime.UtcNow;
        _pollCts = new CancellationTokenSource();
        // The timer's callback is async void in effect: it fires on a pool thread every
        // PollIntervalMs whether or not the previous tick has finished, so ticks can overlap.
        // PollOnceAsync guards each tick by reading _pollCts and swallowing errors.
        _pollTimer = new Timer(async _ => await PollOnceAsync(), null, PollIntervalMs, PollIntervalMs);
    }

    /// <summary>Tear down the timer and token — safe to call when not polling.</summary>
    private void StopPolling()
    {
        // Dispose the timer before cancelling, so no new tick starts against a token source that
        // is about to be disposed.
        _pollTimer?.Dispose();
        _pollTimer = null;
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        _pollCts = null;
    }

    /// <summary>
    /// One poll tick: takes the current gallery and round state and ends
    /// polling once the round reports finished or has run too long. Errors are
    /// swallowed so the timer never faults.
    /// </summary>
    private async Task PollOnceAsync()
    {
        // Capture the token source once, so a StopPolling that runs during the await below is seen
        // through this local and the tick bails out instead of writing stale state.
        var cts = _pollCts;
        if (cts is null || cts.IsCancellationRequested) return;

        try
        {
            _ = AuthState.IsLoggedIn;
            var response = await ApiClient.GetDraftCoversAsync(Id, cts.Token);

            // The round may have been stopped or restarted while the request was in flight; a
            // cancelled tick must not overwrite the candidates or the generating flag.
            if (cts.IsCancellationRequested) return;

            if (response is not null)
            {
                // Replace wholesale rather than appending, so generating more images
                // never stacks duplicate options.
                _candidates = response.Candidates.ToList();
                _roundsRemaining = response.RoundsRemaining;

                // Stop when the server confirms the round completed.
                var wasGenerating = _generating;
                _generating = response.IsGenerating;
                // Polling stops only on the transition from generating to not generating. A first
                // response that already reports not generating leaves the timer running until the
                // time limit or the next StopPolling.
                if (wasGenerating && !_generating)
                {
                    StopPolling();
                }
            }

            // Safety guard: stop polling after 5 minutes so a timer never leaks.
            if ((DateTime.UtcNow - _pollStartedUtc).TotalSeconds > PollMaxSeconds && _generating) StopPolling();

            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // Best-effort: the next tick tries again.
        }
    }

    /// <summary>
    /// Saves the current layered design, then leaves for the cover page.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_saving)
        {
            return;
        }

        _error = null;
        _previewError = false;
        _saving = true;
        await InvokeAsync(StateHasChanged);
        _ = AuthState.IsLoggedIn;

        var response = await ApiClient.SaveCoverDesignAsync(Id, CoverDesignJson.Serialize(BuildDocument()));

        _saving = false;
        // A save counts as successful only when a cover URL comes back. A null response and a
        // refusal both fall through to the error paths below.
        if (response?.CoverUrl is not null)
        {
            _showRestoreBanner = false;
            // The saved design now matches the server, so the browser draft is dropped. Otherwise
            // it would be offered for restore on the next visit.
            _localSnapshotJson = null;
            await ClearLocalSnapshotAsync();
            // Set before navigating so the leave guard lets this navigation through even if edits
            // are still marked dirty.
            _navigationGuardBypassed = true;
            Navigation.NavigateTo($"/write/{Id}/publish/cover", forceLoad: false);
            return;
        }

        // A missing background image on an image kind resets the background
        // instead of showing an error.
        if (response?.ErrorCode == BackgroundMissingCode && BackgroundIsAnImageKind)
        {
            Logger.LogInformation(
                "CoverDesigner.SaveAsync: save refused for draft {DraftId} error={ErrorCode} (null response means check WebBearerTokenHandler for a 401).",
                Id,
                response.ErrorCode);
            // This path returns without setting _error and without a StateHasChanged call, so the
            // reset background is the only visible result.
            ResetUnreadableBackground();
            return;
        }

        _error = DesignErrorMessage(response?.ErrorCode);
        _previewError = false;
        Logger.LogWarning("CoverDesigner.SaveAsync: save refused for draft {DraftId} error={ErrorCode} (null response means check WebBearerTokenHandler for a 401).", Id, response?.ErrorCode);

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Restores the whole working design from one stored revision.
    /// </summary>
    private async Task RestoreAsync(int revisionId)
    {
        if (_restoring)
        {
            return;
        }

        _error = null;
        _previewError = false;
        _restoring = true;
        await InvokeAsync(StateHasChanged);
        _ = AuthState.IsLoggedIn;

        var response = await ApiClient.RestoreCoverDesignRevisionAsync(Id, revisionId);

        _restoring = false;
        // A null response or a null State both end up with the generic or coded error message
        // below.
        var state = response?.State;
        if (state is not null)
        {
            _fonts = state.Fonts;
            _revisions = state.Revisions;
            _authorIsPremium = state.AuthorIsPremium;
            _currentCoverUrl = state.CurrentCoverUrl;
            // The document is loaded inside ApplyEdit, so a restore becomes one undoable step; an
            // empty DocumentJson still records that step while leaving the layers unchanged.
            ApplyEdit(
                _ =>
                {
                    if (!string.IsNullOrWhiteSpace(state.DocumentJson))
                    {
                        LoadDocument(state.DocumentJson!);
                    }
                },
                false);

            // The selection is reset after loading because the old index may point past the end of
            // the restored layer list.
            _selected = _layers.Count > 0 ? 0 : -1;
            return;
        }

        _error = DesignErrorMessage(response?.ErrorCode);
        _previewError = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Turns a server refusal code into the message the designer shows; any
    /// unrecognised or null code resolves to the generic fallback.
    /// </summary>
    private string DesignErrorMessage(string? errorCode) => errorCode switch
    {
        "unsupported_document_version" => L["CoverDesigner_Error_UnsupportedVersion"],
        "invalid_document" => L["CoverDesigner_Error_InvalidDocument"],
        "text_blocked_by_content_safety" => L["CoverDesigner_Error_TextBlocked"],
        "cover_blocked_by_content_safety" => L["CoverDesigner_Error_CoverBlocked"],
        BackgroundMissingCode => L["CoverDesigner_Error_BackgroundMissing"],
        "not_a_draft" => L["CoverDesigner_Error_NotDraft"],
        "storage_error" => L["CoverDesigner_Error_Storage"],
        _ => L["CoverDesigner_Error_Generic"]
    };

    /// <summary>Returns to the cover page to pick or upload a background.</summary>
    private void BackToCover()
    {
        _ = AuthState.IsLoggedIn;
        Navigation.NavigateTo($"/write/{Id}/publish/cover", forceLoad: false);
    }

    /// <summary>True when the background is an image rather than a solid colour or gradient.</summary>
    private bool BackgroundIsAnImageKind =>
        _bgKind is not (CoverBackgroundKind.Color or CoverBackgroundKind.Gradient);

    /// <summary>
    /// True when the background is an image kind with no blob to show.
    /// </summary>
    private bool BackgroundBlobMissing =>
        BackgroundIsAnImageKind && _bgBlobName is null;

    /// <summary>
    /// Inline style for the canvas background preview.
    /// </summary>
    private string CanvasStyle
    {
        get
        {
            if (_bgKind == CoverBackgroundKind.Gradient)
            {
                return $"background-color: {_bgColor}; background-image: {GradientCss(_bgGradientType, _bgGradientAngle, _bgGradientStops)};";
            }

            // Any kind other than solid colour or gradient uses the blob image once a blob name is
            // present. Without a blob only the colour shows, and that colour also sits behind the
            // image while it loads.
            if (_bgKind != CoverBackgroundKind.Color && !BackgroundBlobMissing)
            {
                return $"background-color: {_bgColor}; background-image: url('{MediaUrlResolver.Resolve("/media/covers/" + _bgBlobName)}');";
            }

            return $"background-color: {_bgColor};";
        }
    }

    /// <summary>
    /// Formats a number with the invariant culture, so CSS numbers never
    /// depend on the viewer's culture.
    /// </summary>
    private static string Css(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a CSS gradient from the sorted stop list; with no stops it
    /// falls back to solid white.
    /// </summary>
    private static string GradientCss(CoverGradientType type, double angle, IReadOnlyList<GradientStopEdit> stops)
    {
        // An empty stop list still has to produce a valid CSS gradient, so a single white stop at
        // 0% stands in for it. Stops are sorted because CSS expects positions in ascending order.
        List<GradientStopEdit> sorted = stops.Count == 0
            ? [new GradientStopEdit { Color = "#FFFFFF", Pos = 0 }]
            : stops.OrderBy(s => s.Pos).ToList();
        // Positions are fractions in the range 0 to 1. Example: Pos 0.25 is written as "25%".
        var stopsCss = string.Join(", ", sorted.Select(s => $"{s.Color} {Css(s.Pos * 100)}%"));
        return type == CoverGradientType.Radial
            ? $"radial-gradient(circle, {stopsCss})"
            : $"linear-gradient({Css(angle + 90)}deg, {stopsCss})";
    }

    /// <summary>Formats a fraction with the invariant culture — see <see cref="Css"/>.</summary>
    private static string Fraction(double value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// One layer's position/width/rotation box; a hidden layer gets
    /// <c>display: none</c>.
    /// </summary>
    private static string LayerBoxStyle(LayerEdit layer) =>
        $"left: {Css(layer.X * 100)}%; top: {Css(layer.Y * 100)}%; width: {Css(layer.W * 100)}%; --layer-rotation: {Css(layer.Rotation)}deg;" +
        (layer.Hidden ? " display: none;" : string.Empty);

    /// <summary>
    /// One text layer's font/size/colour/alignment.
    /// </summary>
    private static string LayerTextStyle(LayerEdit layer) =>
        $"font-family: '{layer.Font}', sans-serif; font-size: {Css(layer.SizePct * 100)}cqh; color: {layer.Color}; text-align: {layer.Align.ToString().ToLowerInvariant()}; font-weight: {(layer.Bold ? "700" : "400")}; font-style: {(layer.Italic ? "italic" : "normal")}; text-decoration: {(layer.Underline ? "underline" : "none")}; white-space: pre-line;";

    /// <summary>
    /// One shape layer's position/size/rotation box.
    /// </summary>
    private static string ShapeLayerBoxStyle(LayerEdit layer) =>
        $"left: {Css(layer.X * 100)}%; top: {Css(layer.Y * 100)}%; width: {Css(layer.W * 100)}%; height: {Css(layer.H * 100)}%; --layer-rotation: {Css(layer.Rotation)}deg;" +
        (layer.Hidden ? " display: none;" : string.Empty);

    /// <summary>
    /// A shape layer's fill — solid colour or gradient — plus its opacity.
    /// </summary>
    private static string ShapeFillStyle(LayerEdit layer)
    {
        var fill = layer.FillKind == CoverFillKind.Gradient
            ? $"background-image: {GradientCss(layer.FillGradientType, layer.FillGradientAngle, layer.FillGradientStops)};"
            : $"background-color: {layer.FillColor};";
        return $"{fill} opacity: {Css(layer.Opacity)};";
    }

    /// <summary>
    /// An image layer's fit, corner radius, opacity and filter.
    /// </summary>
    private static string ImageLayerStyle(LayerEdit layer) =>
        $"object-fit: {(layer.ImageFit == CoverImageFit.Cover ? "cover" : "contain")}; border-radius: {Css(layer.CornerRadiusPct * 100)}%; opacity: {Css(layer.Opacity)}; {ImageFilterCss(layer)}";

    /// <summary>
    /// The composed <c>filter</c> declaration for an image layer's sliders;
    /// blur is a fraction of the container height (<c>cqh</c>).
    /// </summary>
    private static string ImageFilterCss(LayerEdit layer) =>
        $"filter: brightness({Css(layer.FilterBrightness)}) contrast({Css(layer.FilterContrast)}) saturate({Css(layer.FilterSaturation)}) hue-rotate({Css(layer.FilterHueDeg)}deg) blur({Css(layer.FilterBlurPct * 100)}cqh);";

    /// <summary>
    /// The layer's display name: the typed name for shapes and images, else a
    /// localised kind label; text layers show their text.
    /// </summary>
    private string LayerName(LayerEdit layer)
    {
        if (layer.Type == LayerEditType.Shape)
        {
            if (!string.IsNullOrWhiteSpace(layer.Name))
            {
                return layer.Name!;
            }
            return L[$"CoverDesigner_Shape_{layer.Shape}"].Value;
        }

        if (layer.Type == LayerEditType.Image)
        {
            if (!string.IsNullOrWhiteSpace(layer.Name))
            {
                return layer.Name!;
            }
            return L["CoverDesigner_LayerKind_Image"].Value;
        }

        // An untitled text layer falls back to a label keyed by its Kind.
        if (!string.IsNullOrWhiteSpace(layer.Text))
        {
            return layer.Text;
        }

        return L[$"CoverDesigner_LayerKind_{layer.Kind}"].Value;
    }

    /// <summary>The default black-to-white gradient.</summary>
    private static List<GradientStopEdit> DefaultGradientStops() =>
        [
            new GradientStopEdit { Color = "#000000", Pos = 0 },
            new GradientStopEdit { Color = "#FFFFFF", Pos = 1 }
        ];

    /// <summary>
    /// The last path segment of a URL, ignoring its query string.
    /// </summary>
    private static string? BlobNameFromUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        var last = url.Split('?', StringSplitOptions.None)[0].TrimEnd('/');
        var slash = last.LastIndexOf('/');
        return slash >= 0 ? last.Substring(slash + 1) : last;
    }

    /// <summary>Parses a number from a text field with the invariant culture.</summary>
    private static bool TryPercent(string raw, out double value)
    {
        return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>The #RRGGBB part of a #RRGGBBAA colour.</summary>
    private static string Rgb(string colour) => colour.Length >= 7 ? colour.Substring(0, 7) : colour;

    /// <summary>The AA part of a #RRGGBBAA colour, defaulting to "A0".</summary>
    private static string AlphaOf(string colour) =>
        colour.Length == 9 ? colour.Substring(7) : "A0";

    // ------------------------------------------------------------------
    // Navigate-away guard + local-session persistence.
    // ------------------------------------------------------------------

    /// <summary>
    /// Stops a client-side navigation leaving this page while there are unsaved
    /// edits and shows the leave prompt instead.
    /// </summary>
    private async Task HandleBeforeInternalNavigationAsync(Microsoft.AspNetCore.Components.Routing.LocationChangingContext context)
    {
        // When the guard is bypassed, or there are no unsaved edits, the navigation goes ahead
        // untouched.
        if (_navigationGuardBypassed || !IsDirty)
        {
            return;
        }

        context.PreventNavigation();
        _pendingNavigationUri = context.TargetLocation;
        _showLeaveConfirm = true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The "Leave anyway" path: store a local snapshot, then follow the intercepted navigation without re-prompting.</summary>
    private async Task ConfirmLeaveAsync()
    {
        _ = AuthState.IsLoggedIn;
        _showLeaveConfirm = false;
        // Set before navigating, so the intercepted navigation that is replayed below is not
        // caught by the guard a second time.
        _navigationGuardBypassed = true;
        // The snapshot is written before leaving, so the edits can be offered for restore when the
        // story is reopened.
        await PersistLocalSnapshotAsync(CoverDesignJson.Serialize(BuildDocument()));
        // With no stored destination, the user is sent to the cover page.
        string target = _pendingNavigationUri ?? $"/write/{Id}/publish/cover";
        _pendingNavigationUri = null;
        Navigation.NavigateTo(target, forceLoad: false);
    }

    /// <summary>"Stay here" — dismiss the prompt and drop the intercepted destination.</summary>
    private void CancelLeave()
    {
        _showLeaveConfirm = false;
        _pendingNavigationUri = null;
    }

    // ------------------------------------------------------------------
    // Per-story local snapshot in browser storage, via JS interop. Every call
    // is wrapped so a missing or blocked store only disables local persistence.
    // ------------------------------------------------------------------

    private async Task PersistLocalSnapshotAsync(string? documentJson)
    {
        try
        {
            // An empty document clears any stored draft instead of saving a blank one.
            if (string.IsNullOrWhiteSpace(documentJson))
            {
                await ClearLocalSnapshotAsync();
                return;
            }

            if (await JS.InvokeAsync<bool>("garreLorCoverDesignerDraft.save", Id, documentJson))
            {
                // The refusal warning is logged once per failure streak, and the first successful
                // write after it logs the recovery.
                if (_localSnapshotFailureReported)
                {
                    _localSnapshotFailureReported = false;
                    Logger.LogInformation("CoverDesigner: local design snapshot recovered for story {StoryId} — the browser is accepting writes again.", Id);
                }
                return;
            }

            if (!_localSnapshotFailureReported)
            {
                _localSnapshotFailureReported = true;
                Logger.LogWarning(
                    "CoverDesigner: the browser refused to store the local design snapshot for story {StoryId}. The designer still works; a refresh or a crash will now lose this session's edits.",
                    Id);
            }
        }
        catch (JSDisconnectedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (OperationCanceledException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (ObjectDisposedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (InvalidOperationException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (Exception ex)
        {
            if (!_localSnapshotFailureReported)
            {
                _localSnapshotFailureReported = true;
                Logger.LogWarning(
                    ex,
                    "CoverDesigner: local design snapshot write failed for story {StoryId}.",
                    Id);
            }
        }
    }

    private async Task ClearLocalSnapshotAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("garreLorCoverDesignerDraft.clear", Id);
        }
        catch (JSDisconnectedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (OperationCanceledException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (ObjectDisposedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (InvalidOperationException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (JSException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
    }

    private void LogLocalSnapshotTeardown(Exception ex) =>
        // Local persistence failures never break the design, so they log at debug level.
        Logger.LogDebug(
            ex,
            "CoverDesigner: local design snapshot interop skipped for story {StoryId} — the JS runtime is unavailable (prerender, or the circuit is going away).",
            Id);

    private async Task CheckForLocalRestoreAsync()
    {
        // Reset first, so a failed or empty load never leaves a stale banner from an earlier
        // check.
        _showRestoreBanner = false;
        _localSnapshotJson = null;
        try
        {
            var snapshotJson = await JS.InvokeAsync<string?>("garreLorCoverDesignerDraft.load", Id);
            if (string.IsNullOrWhiteSpace(snapshotJson))
            {
                return;
            }

            // A stored draft that matches the current design, compared with ordinal string
            // equality, gives nothing worth restoring, so it is cleared instead of being offered.
            var currentSnapshotJson = CoverDesignJson.Serialize(BuildDocument());
            if (string.Equals(snapshotJson, currentSnapshotJson, StringComparison.Ordinal))
            {
                await ClearLocalSnapshotAsync();
                return;
            }

            _localSnapshotJson = snapshotJson;
            _showRestoreBanner = true;
            Logger.LogInformation(
                "CoverDesigner: local design restore OFFERED for story {StoryId} localSnapshotChars={LocalChars} — the browser copy differs from the saved design.",
                Id,
                snapshotJson.Length);
        }
        catch (JSDisconnectedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (OperationCanceledException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (ObjectDisposedException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (InvalidOperationException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
        catch (JSException ex)
        {
            LogLocalSnapshotTeardown(ex);
        }
    }

    private void RestoreLocalSnapshot()
    {
        _ = AuthState.IsLoggedIn;
        string? snapshotJson = _localSnapshotJson;
        if (string.IsNullOrWhiteSpace(snapshotJson))
        {
            return;
        }

        _showRestoreBanner = false;
        _localSnapshotJson = null;
        // LoadDocument runs inside ApplyEdit, so restoring the browser draft can be undone like
        // any other edit.
        ApplyEdit(_ => LoadDocument(snapshotJson), false);

        _selected = _layers.Count > 0 ? 0 : -1;
    }

    private async Task DiscardLocalSnapshotAsync()
    {
        _ = AuthState.IsLoggedIn;
        _showRestoreBanner = false;
        _localSnapshotJson = null;
        await ClearLocalSnapshotAsync();
    }

    // ------------------------------------------------------------------
    // Tear-down
    // ------------------------------------------------------------------

    public async ValueTask DisposeAsync()
    {
        StopPolling();

        // Cancel any queued preview re-render.
        _previewTimer?.Dispose();
        _previewTimer = null;
        // The exchange takes the token source out atomically, so a preview callback running at the
        // same moment cannot cancel or dispose it a second time.
        TryCancel(Interlocked.Exchange(ref _previewCts, null));

        if (_module is not null)
        {
            try
            {
                // The module's own dispose runs only once it has been wired. The exceptions below
                // are the ones expected when the circuit is already gone during teardown.
                if (_jsWired) await _module.InvokeVoidAsync("dispose");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
            catch (JSException)
            {
            }
            catch (Exception ex) when (ex is ObjectDisposedException or TaskCanceledException)
            {
            }
        }

        _selfRef?.Dispose();
    }
}
