using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.CoverDesign.Model;
using GarreLor.Domain.Categories;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using System.Text.Json;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// The cover designer: an element editor over the composition document. On first open it seeds
/// a document from the current cover, the story title and the author. Every edit re-previews
/// server-side after a short debounce.
/// </summary>
public partial class CoverDesigner : ComponentBase, IAsyncDisposable
{
    [Parameter] public int Id { get; set; }

    [Inject] NavigationManager Navigation { get; set; } = default!;
    [Inject] IAuthState AuthState { get; set; } = default!;
    [Inject] IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] IFeatureFlags Flags { get; set; } = default!;
    [Inject] IJSRuntime JS { get; set; } = default!;
    [Inject] ILogger<CoverDesigner> Logger { get; set; } = default!;
    [Inject] IStringLocalizer<StoriesResource> L { get; set; } = default!;

    // Background tab state ---------------------------------------------------------------

    bool HasInheritableCurrentCover
        => !string.IsNullOrEmpty(_currentCoverUrl) && !SharedCoverBlobs.IsGenericPlaceholder(_currentCoverUrl);

    // Derived helpers --------------------------------------------------------------------

    LayerEdit? SelectedLayer => _selected is >= 0 && _selected < _layers.Count ? _layers[_selected] : null;

    int ImageLayerCount => _layers.Count(l => l.Type == LayerEditType.Image);

    int GeneratedImageLayerCount => _layers.Count(l => l.Type == LayerEditType.Image && l.ImageSource == CoverImageSource.Generated);

    // Lifecycle --------------------------------------------------------------------------

    protected override async Task OnInitializedAsync()
    {
        if (!AuthState.IsLoggedIn) return;
        if (!Flags.CoverDesignerEnabled)
        {
            Navigation.NavigateTo($"/write/{Id}/publish/cover", forceLoad: false);
            return;
        }

        _ = AuthState.IsLoggedIn;
        var draft = await ApiClient.GetDraftAsync(Id);
        var state = await ApiClient.GetCoverDesignAsync(Id);
        // With no design state the page shows a generic error and stops, so the fonts, revisions
        // and layers stay unset.
        if (state is null)
        {
            _error = L["CoverDesigner_Error_Generic"];
            _previewError = false;
            _loaded = true;
            return;
        }
        _fonts = state.Fonts;
        _revisions = state.Revisions;
        _authorIsPremium = state.AuthorIsPremium;
        _currentCoverUrl = state.CurrentCoverUrl;

        if (!string.IsNullOrWhiteSpace(state.DocumentJson))
            LoadDocument(state.DocumentJson);
        else
            SeedFirstDocument(draft, state.PublishAsName);

        // The first layer is selected so the properties panel and the arrow keys have a target
        // straight away.
        if (_layers.Count > 0) _selected = 0;

        // Any locally saved snapshot is checked after the document is loaded or seeded, so there
        // is something to compare it with.
        await CheckForLocalRestoreAsync();

        var candidates = await ApiClient.GetDraftCoversAsync(Id);
        if (candidates is not null)
        {
            _candidates = candidates.Candidates.ToList();
            _roundsRemaining = candidates.RoundsRemaining;
            _generating = candidates.IsGenerating;
            if (_generating) StartPolling();
        }

        _loaded = true;
        _previewPending = true;
        // The first preview runs directly with no debounce, and it is not awaited so loading is
        // not held up.
        _ = RunPreviewAsync(GarreLor.CoverDesign.Model.CoverDesignJson.Serialize(BuildDocument()));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs again after each render until wiring succeeds, so a failed JS init is retried on
        // the next render.
        if (!_loaded || _jsWired) return;
        // Mirror OnInitializedAsync's gates: no auth/flag guard would spin up the
        // interop module for a navigation race and then fail the data fetch.
        if (!AuthState.IsLoggedIn || !Flags.CoverDesignerEnabled) return;
        // The reference and module are created once and kept across retries.
        _selfRef ??= DotNetObjectReference.Create(this);
        try
        {
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            await _module.InvokeVoidAsync("init", _canvasRef, _selfRef);
            _jsWired = true;

            // A narrow viewport closes the tools and properties panels on first entry. Initial
            // state only — panels stay user-controllable thereafter.
            var viewportWidth = await _module.InvokeAsync<int>("viewportWidth");
            // A width of 0 is treated as unknown and leaves the panels open.
            if (viewportWidth > 0 && viewportWidth < 1024)
            {
                _toolsOpen = false;
                _propsOpen = false;
                StateHasChanged();
            }
        }
        catch (JSDisconnectedException)
        {
            // Circuit dropped mid-load; nothing to wire up.
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "CoverDesigner: canvas drag/resize init failed for story {StoryId}.", Id);
        }
        catch (InvalidOperationException)
        {
            // Renderer already disposed this component (tab closed during load).
        }
    }

    /// <summary>
    /// Drag-to-move: the edit overlay's pointerup reports back the frame-relative centre
    /// fractions. Reuses the slider code path so the preview/undo behave identically.
    /// </summary>
    [JSInvokable("OnLayerMoved")]
    public Task OnLayerMovedAsync(int index, double x, double y)
    {
        if (index < 0 || index >= _layers.Count) return Task.CompletedTask;
        // Locked layers ignore overlay gestures even if the overlay still reports them.
        if (_layers[index].Locked) return Task.CompletedTask;
        _selected = index;
        ApplyEdit(s => { s.Layers[index].X = x; s.Layers[index].Y = y; }, coalesce: true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Drag-resize for an image layer: width from a handle, optionally with a new size,
    /// <c>W</c>/<c>SizePct</c> frame fractions.
    /// </summary>
    [JSInvokable("OnLayerResized")]
    public Task OnLayerResizedAsync(int index, double w, double? sizePct = null)
    {
        if (index < 0 || index >= _layers.Count) return Task.CompletedTask;
        if (_layers[index].Locked) return Task.CompletedTask;
        _selected = index;
        ApplyEdit(s =>
        {
            s.Layers[index].W = w;
            // The size is changed only when the overlay sends one; null keeps the current size.
            if (sizePct is { } pct) s.Layers[index].SizePct = pct;
        }, coalesce: true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Drag-move + handle-resize for a text or shape layer: the overlay recombines
    /// centre/size/rotation into the layer's frame fractions after each pointerup.
    /// </summary>
    [JSInvokable("OnLayerTransformed")]
    public Task OnLayerTransformedAsync(int index, double x, double y, double w, double h, double rotation)
    {
        if (index < 0 || index >= _layers.Count) return Task.CompletedTask;
        // Image layers have no height or rotation here, so a stray transform from the overlay is
        // ignored.
        if (_layers[index].Type == LayerEditType.Image) return Task.CompletedTask; // image layers resize via OnLayerResizedAsync
        if (_layers[index].Locked) return Task.CompletedTask;
        _selected = index;
        ApplyEdit(s =>
        {
            s.Layers[index].X = x;
            s.Layers[index].Y = y;
            s.Layers[index].W = w;
            s.Layers[index].H = h;
            s.Layers[index].Rotation = rotation;
        }, coalesce: true);
        return Task.CompletedTask;
    }

    void Mutated(bool coalesce = false)
    {
        // TryCancel tolerates a source that a finishing preview has just disposed, which can
        // happen because previews complete off the synchronisation context.
        TryCancel(_previewCts); // cancel any in-flight preview now, not when the debounce fires
        _previewPending = true;
        SchedulePreview(coalesce);
        StateHasChanged();
    }

    /// <summary>
    /// Re-arms the debounce timer for the current document. <paramref name="coalesce"/> selects the
    /// <see cref="PreviewDebounceMs"/> window — used for slider drags so one gesture yields only a
    /// few preview requests rather than one per pixel. Discrete actions keep the
    /// <see cref="DiscreteDebounceMs"/> window.
    /// </summary>
    void SchedulePreview(bool coalesce)
    {
        // Serialize now, on the synchronising context, so the background preview never reads
        // editor state that a subsequent edit is concurrently mutating.
        var documentJson = GarreLor.CoverDesign.Model.CoverDesignJson.Serialize(BuildDocument());
        var delay = coalesce ? PreviewDebounceMs : DiscreteDebounceMs;

        // Only a dirty document is written to the local snapshot.
        var snapshotJson = IsDirty ? documentJson : null;

        // Disposing the old timer is what restarts the debounce; each new edit pushes the preview
        // back by the full delay.
        _previewTimer?.Dispose();
        _previewPending = true;
        // The callback runs on a thread-pool thread, so it captures only the JSON and snapshot
        // prepared above and never reads editor fields; UI updates go back through InvokeAsync
        // inside RunPreviewAsync.
        _previewTimer = new Timer(async _ =>
        {
            await PersistLocalSnapshotAsync(snapshotJson);
            await RunPreviewAsync(documentJson);
        }, null, Math.Max(1, delay), Timeout.Infinite);
    }

    async Task RunPreviewAsync(string documentJson)
    {
        // Stays null when the missing-background refusal returns early, which the finally block
        // checks before disposing.
        CancellationTokenSource cts = null!;
        try
        {
            // A declared background object the server cannot find would make every preview
            // fail, so refuse up front and say so.
            if (BackgroundBlobMissing)
            {
                _error = DesignErrorMessage(BackgroundMissingCode);
                _previewError = true;
                _previewPending = false;
                LogPreviewRefusal(BackgroundMissingCode);
                await InvokeAsync(StateHasChanged);
                return;
            }
            cts = new CancellationTokenSource();
            // Installing this request's source cancels whichever request was current, so at most
            // one preview is live and a late reply from an older one is dropped by the check
            // below.
            Interlocked.Exchange(ref _previewCts, cts)?.Cancel();
            _ = AuthState.IsLoggedIn;
            var preview = await ApiClient.PreviewCoverDesignAsync(Id, documentJson, cts.Token);
            // Both tests are needed: a request can finish before noticing its cancellation, and a
            // newer request may already have replaced the slot without cancelling this one yet.
            if (cts.IsCancellationRequested || !ReferenceEquals(_previewCts, cts)) return;
            if (preview.Png is { Length: > 0 })
            {
                _previewDataUrl = $"data:{preview.ContentType};base64,{Convert.ToBase64String(preview.Png)}";
                // A successful preview clears only an error that came from a preview, leaving load
                // errors in place.
                if (_previewError) { _error = null; _previewError = false; }
            }
            else if (preview.ErrorCode == BackgroundMissingCode && BackgroundIsAnImageKind)
            {
                LogPreviewRefusal(preview.ErrorCode);
                // ResetUnreadableBackground calls ApplyEdit and StateHasChanged, so it has to run
                // on the renderer's context.
                await InvokeAsync(ResetUnreadableBackground);
            }
            else if (preview.ErrorCode is { } errorCode)
            {
                // A definitive refusal: say so, keep the last good preview on screen, and log it.
                _error = DesignErrorMessage(errorCode);
                _previewError = true;
                LogPreviewRefusal(errorCode);
            }
            else
            {
                // Nothing to show and no error code, so the last good preview is simply kept.
                // Logged so a persistently blank preview isn't fully dark.
                Logger.LogInformation("CoverDesigner: preview returned nothing for story {StoryId}; keeping the last good preview.", Id);
            }
            _previewPending = false;
            await InvokeAsync(StateHasChanged);
        }
        catch (OperationCanceledException) { return; }  // superseded by a newer edit; finally still disposes this cts
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "CoverDesigner: preview failed for story {StoryId}.", Id);
            // Only the still-current request clears its spinner. A superseded request returns
            // without touching state: the newer request closes the spinner instead.
            try
            {
                // Only the request still in the slot clears the spinner; a superseded one leaves
                // it to the newer request.
                if (ReferenceEquals(_previewCts, cts))
                {
                    _previewPending = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception uiEx) when (uiEx is ObjectDisposedException or JSDisconnectedException or InvalidOperationException)
            {
                // Circuit shut down while a fire-and-forget preview raced it — nothing to
                // re-render.
            }
        }
        finally
        {
            if (cts is not null)
            {
                // Clear only our own slot, so a newer request's cts is never left disposed
                // while still installed.
                Interlocked.CompareExchange(ref _previewCts, null, cts);
                cts.Dispose();
            }
        }
    }

    /// <summary>Logs a refused preview, the expected case — a background the server has lost
    /// track of — at lower severity.</summary>
    void LogPreviewRefusal(string errorCode)
    {
        if (errorCode == BackgroundMissingCode)
            Logger.LogInformation(
                "CoverDesigner: preview refused for story {StoryId} error={ErrorCode}; keeping the last good preview.",
                Id, errorCode);
        else
            Logger.LogWarning(
                "CoverDesigner: preview refused for story {StoryId} error={ErrorCode}; keeping the last good preview.",
                Id, errorCode);
    }

    static void TryCancel(CancellationTokenSource? cts)
    {
        try { cts?.Cancel(); }
        catch (ObjectDisposedException) { /* a racing preview already disposed it — nothing to cancel */ }
    }

    // State + history --------------------------------------------------------------------

    /// <summary>
    /// True once the canvas carries edits — an undo history entry is the marker. Only a dirty
    /// document is written to the local snapshot.
    /// </summary>
    public bool IsDirty => _undoStack.Count > 0;

    public bool CanUndo => _undoStack.Count > 0;
    public bool CanRedo => _redoStack.Count > 0;

    /// <summary>
    /// Number of undo steps currently held.
    /// </summary>
    public int UndoDepth => _undoStack.Count;

    /// <param name="coalesce">
    /// True for continuous gestures (slider drag, colour-picker drag) — a run of coalescing edits
    /// collapses into a single history entry instead of one per intermediate value.
    /// Discrete edits pass false and always record their own entry.
    /// </param>
    void ApplyEdit(Action<EditorState> mutate, bool coalesce = false)
    {
        // A new history entry is pushed unless this edit continues a run of coalescing edits. The
        // snapshot is taken before mutating, so undo returns to the state before the whole
        // gesture.
        if (!coalesce || !_lastEditWasCoalesced || _undoStack.Count == 0)
        {
            _undoStack.Add(CaptureSnapshot());
            // Bound memory growth on very long editing sessions.
            if (_undoStack.Count > MaxUndoDepth)
                _undoStack.RemoveAt(0);
        }
        // Recorded after the push decision so the next coalescing call knows whether to join this
        // entry.
        _lastEditWasCoalesced = coalesce;

        mutate(new EditorState(this));
        // Any fresh edit invalidates the redo branch.
        _redoStack.Clear();
        Mutated(coalesce);
    }

    [JSInvokable]
    public void Undo()
    {
        _ = AuthState.IsLoggedIn;
        if (_undoStack.Count == 0) return;
        // Without this, a drag right after an undo would coalesce into the entry that undo just
        // exposed and overwrite it.
        _lastEditWasCoalesced = false; // an undo/redo boundary always starts a fresh history entry
        var snapshot = _undoStack[^1];
        _undoStack.RemoveAt(_undoStack.Count - 1);
        // The current state goes onto the opposite stack before restoring, so redo can return to
        // it.
        _redoStack.Add(CaptureSnapshot());
        RestoreSnapshot(snapshot);
        Mutated();
    }

    [JSInvokable]
    public void Redo()
    {
        _ = AuthState.IsLoggedIn;
        if (_redoStack.Count == 0) return;
        _lastEditWasCoalesced = false;
        var snapshot = _redoStack[^1];
        _redoStack.RemoveAt(_redoStack.Count - 1);
        _undoStack.Add(CaptureSnapshot());
        RestoreSnapshot(snapshot);
        Mutated();
    }

    /// <summary>
    /// Arrow-key nudging for the selected layer while the canvas has focus: one unit =
    /// <see cref="NudgeStep"/> of the frame, <see cref="NudgeStepCoarse"/> with shift; clamped to
    /// the frame.
    /// </summary>
    void HandleCanvasKeyDown(KeyboardEventArgs e)
    {
        if (TryArrowDelta(e.Key, out var dx, out var dy))
            NudgeSelectedLayer(dx, dy, e.ShiftKey);
    }

    /// <summary>Maps an arrow key to a unit delta (y grows downward, matching the canvas).</summary>
    static bool TryArrowDelta(string? key, out int dx, out int dy)
    {
        switch (key)
        {
            case "ArrowLeft": dx = -1; dy = 0; return true;
            case "ArrowRight": dx = 1; dy = 0; return true;
            case "ArrowUp": dx = 0; dy = -1; return true;
            case "ArrowDown": dx = 0; dy = 1; return true;
            default: dx = 0; dy = 0; return false;
        }
    }

    void NudgeSelectedLayer(int dx, int dy, bool coarse)
    {
        // With no valid selection a key press does nothing and adds no history entry.
        if (_selected < 0 || _selected >= _layers.Count) return;
        var step = coarse ? NudgeStepCoarse : NudgeStep;
        var i = _selected;
        // Consecutive presses coalesce into one undo entry.
        ApplyEdit(s =>
        {
            // Each axis is clamped to 0..1 on its own. For example, X 0.995 nudged right with a
            // 0.01 step stays at 1.
            s.Layers[i].X = Math.Clamp(s.Layers[i].X + dx * step, 0, 1);
            s.Layers[i].Y = Math.Clamp(s.Layers[i].Y + dy * step, 0, 1);
        }, coalesce: true);
    }

    // Document snapshots + (de)serialization ---------------------------------------------

    DesignSnapshot CaptureSnapshot() => new()
    {
        BgKind = _bgKind,
        BgBlobName = _bgBlobName,
        BgColor = _bgColor,
        BgGradientType = _bgGradientType,
        BgGradientAngle = _bgGradientAngle,
        BgGradientStops = _bgGradientStops.Select(s => s.Clone()).ToList(),
        PromptUseCategory = _promptUseCategory,
        PromptUseDescription = _promptUseDescription,
        PromptCustom = _promptCustom,
        Layers = _layers.Select(l => l.Clone()).ToList(),
        LogoCorner = _logoCorner,
        LogoHidden = _logoHidden
    };

    void RestoreSnapshot(DesignSnapshot snapshot)
    {
        _bgKind = snapshot.BgKind;
        _bgBlobName = snapshot.BgBlobName;
        _bgColor = snapshot.BgColor;
        _bgGradientType = snapshot.BgGradientType;
        _bgGradientAngle = snapshot.BgGradientAngle;
        // Stops and layers are cloned again on restore so later edits never change the objects
        // held in history, which would corrupt a second undo of the same step.
        _bgGradientStops = snapshot.BgGradientStops.Select(s => s.Clone()).ToList();
        _promptUseCategory = snapshot.PromptUseCategory;
        _promptUseDescription = snapshot.PromptUseDescription;
        _promptCustom = snapshot.PromptCustom;
        _layers.Clear();
        _layers.AddRange(snapshot.Layers.Select(l => l.Clone()));
        _logoCorner = snapshot.LogoCorner;
        _logoHidden = snapshot.LogoHidden;
        // Keeps the selection in range when the restored snapshot has fewer layers; for example,
        // selection 3 with two layers becomes 1, and an empty list gives -1.
        _selected = _layers.Count == 0 ? -1 : Math.Min(_selected, _layers.Count - 1);
    }

    void LoadDocument(string json)
    {
        CoverDesignDocument doc;
        try
        {
            doc = CoverDesignJson.Deserialize(json);
        }
        catch (CoverDesignVersionException vex)
        {
            // A stored document of a newer version is surfaced rather than silently re-seeded
            // over the work.
            Logger.LogWarning(vex, "CoverDesigner: stored document for story {StoryId} is a future version.", Id);
            _error = L["CoverDesigner_Error_UnsupportedVersion"];
            _previewError = false;
            return;
        }
        catch (JsonException jex)
        {
            // Not a version mismatch — genuinely unparseable JSON. Surface it rather than
            // silently re-seeding over the author's work.
            Logger.LogWarning(jex, "CoverDesigner: stored document for story {StoryId} did not parse.", Id);
            _error = L["CoverDesigner_Error_InvalidDocument"];
            _previewError = false;
            return;
        }

        _bgKind = doc.Background.Kind;
        _bgBlobName = doc.Background.BlobName;
        // A missing colour falls back to the default, so switching to Colour later always has a
        // value.
        _bgColor = doc.Background.Color ?? DefaultBackgroundColour;
        // An image background that names the shared generic placeholder would only render that
        // placeholder; start from the default colour instead.
        var colourOrGradient = _bgKind is CoverBackgroundKind.Color or CoverBackgroundKind.Gradient;
        // Colour and gradient backgrounds ignore any blob name, so only the other kinds are
        // checked against the placeholder.
        if (!colourOrGradient
            && SharedCoverBlobs.IsGenericPlaceholder(_bgBlobName))
        {
            Logger.LogInformation(
                "CoverDesigner: stored design for story {StoryId} names the shared generic placeholder {BlobName} as its {Kind} background; starting from the default colour.",
                Id, _bgBlobName, _bgKind);
            _bgKind = CoverBackgroundKind.Color;
            _bgBlobName = null;
        }
        _bgGradientType = doc.Background.Gradient?.Type ?? CoverGradientType.Linear;
        _bgGradientAngle = doc.Background.Gradient?.Angle ?? 0;
        // An absent or empty stop list falls back to the default stops, so the gradient editor
        // always has stops to show.
        _bgGradientStops = doc.Background.Gradient?.Stops.Count > 0
            ? doc.Background.Gradient.Stops.Select(s => new GradientStopEdit { Color = s.Color, Pos = s.Pos }).ToList()
            : DefaultGradientStops();
        _promptUseCategory = doc.Background.Prompt?.UseCategory ?? false;
        // When there is no prompt, the defaults are to skip the category and use the description.
        _promptUseDescription = doc.Background.Prompt?.UseDescription ?? true;
        _promptCustom = doc.Background.Prompt?.Custom;
        _logoCorner = doc.Logo.Corner;
        _logoVariant = doc.Logo.Variant;
        _logoHidden = doc.Logo.Hidden;
        _layers.Clear();
        // Layers of an unrecognised type are skipped without any message, and the next save writes
        // the document without them.
        foreach (var layer in doc.Layers)
        {
            if (layer is CoverTextLayer t) _layers.Add(LayerEdit.FromText(t));
            else if (layer is CoverShapeLayer sh) _layers.Add(LayerEdit.FromShape(sh));
            else if (layer is CoverImageLayer img) _layers.Add(LayerEdit.FromImage(img));
        }
    }

    void SeedFirstDocument(StoryDetailDto? draft, string? publishAsName)
    {
        // First design seeds from where the story stands: the "use existing cover" background
        // (unless there is none or it is the shared generic placeholder) plus the title and
        // author name as the text layers.
        if (HasInheritableCurrentCover)
        {
            _bgKind = CoverBackgroundKind.Inherited;
            _bgBlobName = BlobNameFromUrl(_currentCoverUrl!);
        }

        _layers.Add(new LayerEdit
        {
            Kind = CoverLayerKind.Title,
            Text = draft?.Title ?? string.Empty,
            X = 0.5,
            Y = 0.28,
            W = 0.8,
            SizePct = 0.09,
            Bold = true
        });
        _layers.Add(new LayerEdit
        {
            Kind = CoverLayerKind.Author,
            Text = !string.IsNullOrWhiteSpace(publishAsName) ? publishAsName! : (draft?.AuthorName ?? string.Empty),
            X = 0.5,
            Y = 0.85,
            W = 0.8,
            SizePct = 0.045
        });
    }

    CoverDesignDocument BuildDocument() => new()
    {
        V = CoverDesignDocument.CurrentVersion,
        Background = new CoverBackground
        {
            Kind = _bgKind,
            BlobName = _bgKind is CoverBackgroundKind.Color or CoverBackgroundKind.Gradient ? null : _bgBlobName,
            Color = _bgKind == CoverBackgroundKind.Color || _bgKind == CoverBackgroundKind.Gradient ? _bgColor : null,
            Gradient = _bgKind != CoverBackgroundKind.Gradient ? null : new CoverGradient
            {
                Type = _bgGradientType,
                Angle = _bgGradientAngle,
                Stops = [.. _bgGradientStops
                    .Select(s => new CoverGradientStop { Color = s.Color, Pos = s.Pos })]
            },
            Prompt = _bgKind != CoverBackgroundKind.Generated ? null : new CoverBackgroundPrompt
            {
                UseCategory = _promptUseCategory,
                UseDescription = _promptUseDescription,
                Custom = string.IsNullOrWhiteSpace(_promptCustom) ? null : _promptCustom
            }
        },
        Layers = [.. _layers.Select(l => l.ToLayer())],
        Logo = new CoverLogo
        {
            Corner = _logoCorner,
            Variant = _logoVariant,
            Hidden = _logoHidden
        }
    };

    // Background tab actions -------------------------------------------------------------

    void SetBackgroundKind(CoverBackgroundKind kind)
    {
        // A new background choice replaces the notice from an earlier reset.
        _backgroundResetNotice = null;
        ApplyEdit(s => {
            s.BgKind = kind;
            // Switching to the previous cover resets the blob to the current cover, or to null
            // when there is none to inherit.
            if (kind == CoverBackgroundKind.Inherited)
                s.BgBlobName = HasInheritableCurrentCover ? BlobNameFromUrl(_currentCoverUrl!) : null;
        });
    }

    /// <summary>
    /// Rescue when the canvas is stuck on a background the server no longer has (see
    /// BackgroundBlobMissing): back to the empty Colour state, recorded as an ordinary edit,
    /// with a notice for the author.
    /// </summary>
    void ResetUnreadableBackground()
    {
        ApplyEdit(s =>
        {
            s.BgKind = CoverBackgroundKind.Color;
            s.BgBlobName = null;
        });
        // The preview-error banner was about this background, so it clears with it.
        if (_previewError) { _error = null; _previewError = false; }
        _backgroundResetNotice = L["CoverDesigner_Notice_BackgroundReset"];
        StateHasChanged();
    }

    void SetBackgroundColour(string? value)
    {
        // A blank swatch (a cleared text field, or the picker dismissed without a commit) must
        // not leave an unsaveable empty colour — the last valid colour stays.
        ApplyEdit(s => { if (!string.IsNullOrWhiteSpace(value)) s.BgColor = value!; });
    }
}
