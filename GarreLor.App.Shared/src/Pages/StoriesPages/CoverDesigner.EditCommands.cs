/*
 * Turns the cover designer's UI events into edits of the design state. Most handlers check the
 * current view state (_layers, _bgGradientStops or SelectedLayer), parse their string input with
 * TryPercent, Enum.TryParse or int.TryParse, and return silently on bad input. Otherwise they pass
 * a mutation of the edit state s to ApplyEdit, with coalesce true for continuous inputs such as
 * sliders and typed text, and false for one-off picks, toggles and structural changes. Layer adds,
 * moves, removals and duplicates also update _selected, which the per-layer setters copy before
 * editing. The two upload handlers buffer the picked file and send it through ApiClient, then
 * either apply an edit using the returned blob name or set an error message and log the failure.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.CoverDesign.Model;

namespace GarreLor.App.Shared.Pages.StoriesPages;

public partial class CoverDesigner : ComponentBase, IAsyncDisposable
{
    // ─── Cover background (generate's original design) ───

    private void SetUseCategory(bool value) =>
        ApplyEdit(s => s.PromptUseCategory = value, coalesce: false);

    /// <summary>
    /// The two checkboxes are discrete toggles and pass coalesce false. The free-text prompt is
    /// typed input and passes true, which is the same split every setter below makes between
    /// one-off picks and continuous input.
    /// </summary>
    private void SetUseDescription(bool value) =>
        ApplyEdit(s => s.PromptUseDescription = value, coalesce: false);

    private void SetCustomPrompt(string? value) =>
        ApplyEdit(s => s.PromptCustom = value, coalesce: true);

    private void ToggleTools()
    {
        // Handlers that start with this line read the property only for its side effect and
        // discard the value; the upload handler's comment gives the reason. The dock toggles
        // change only local flags and never call ApplyEdit.
        _ = AuthState.IsLoggedIn;
        _toolsOpen = !_toolsOpen;
    }
    private void ToggleProps()
    {
        _ = AuthState.IsLoggedIn;
        _propsOpen = !_propsOpen;
    }
    private void CloseDocks()
    {
        // Mobile drawers, rev5 §21.2 — a backdrop tap closes both sheets.
        _ = AuthState.IsLoggedIn;
        // Both flags are cleared unconditionally, so a backdrop tap closes whichever sheet is open
        // and does nothing when neither is.
        _toolsOpen = false;
        _propsOpen = false;
    }

    // ─── Background-gradient edits (generate's original, + image) ───

    private void SetBgGradientType(string value)
    {
        // An unknown string leaves the type unchanged instead of throwing. Enum.TryParse also
        // accepts numeric strings such as "1".
        if (Enum.TryParse<CoverGradientType>(value, out var type))
            ApplyEdit(s => s.BgGradientType = type, coalesce: false);
    }

    private void SetBgGradientAngle(string value)
    {
        // The parsed value is stored as whole degrees with no scaling, unlike the stop position
        // below, which divides by 100.
        if (TryPercent(value, out var degrees))
            ApplyEdit(s => s.BgGradientAngle = degrees, coalesce: true);
    }

    private void SetBgGradientStopColour(int index, string value)
    {
        // Casting to uint folds the negative and too-large checks into one comparison: index -1
        // becomes 4294967295, which is never below a list count. The bound is read from
        // _bgGradientStops while the lambda writes s.BgGradientStops, so the two are expected to
        // hold the same stops when the edit runs.
        if (string.IsNullOrWhiteSpace(value) || (uint)index >= (uint)_bgGradientStops.Count)
            return;
        ApplyEdit(s => s.BgGradientStops[index].Color = value, coalesce: false);
    }

    private void SetBgGradientStopPos(int index, string value)
    {
        if (!TryPercent(value, out var pct) || (uint)index >= (uint)_bgGradientStops.Count)
            return;
        // Position is stored as a fraction: an input of "35" becomes 0.35. The edit coalesces
        // because the position is dragged.
        ApplyEdit(s => s.BgGradientStops[index].Pos = pct / 100d, coalesce: true);
    }

    private void AddBgGradientStop()
    {
        // MaxGradientStops caps additions. A new stop is white and sits at 1.0, the far end of the
        // gradient.
        if (_bgGradientStops.Count >= MaxGradientStops)
            return;
        ApplyEdit(s => s.BgGradientStops.Add(new GradientStopEdit { Color = "#FFFFFF", Pos = 1.0 }), coalesce: false);
    }

    private void RemoveBgGradientStop(int index)
    {
        if (_bgGradientStops.Count <= MinGradientStops || (uint)index >= (uint)_bgGradientStops.Count)
            return; // a gradient stays ≥2 stops
        ApplyEdit(s => s.BgGradientStops.RemoveAt(index), coalesce: false);
    }

    /// <summary>Sets a generated candidate as the cover background.</summary>
    private void UseCandidate(string blobName)
    {
        _ = AuthState.IsLoggedIn;
        // Kind and blob name change in one lambda, so they form a single edit. Unlike the layer
        // variant below, the blob name is not checked for blank here.
        ApplyEdit(s =>
        {
            s.BgKind = CoverBackgroundKind.Generated; // candidates are generated images
            s.BgBlobName = blobName;
        }, coalesce: false);
    }

    /// <summary>Adds a generated candidate as a new image LAYER.</summary>
    private void UseCandidateAsImageLayer(string blobName)
    {
        _ = AuthState.IsLoggedIn;
        // A blank name, eight or more image layers, or three or more generated image layers each
        // end the call with no change and no message.
        if (string.IsNullOrWhiteSpace(blobName))
            return;
        if (ImageLayerCount >= 8)
            return;
        // Mirrors the API's cap on generated image layers — ignore an over-limit call.
        if (GeneratedImageLayerCount >= 3)
            return;

        // Id is the first 8 hex characters of a GUID in "n" format (32 hex digits, no hyphens).
        ApplyEdit(s => s.Layers.Add(new LayerEdit
        {
            Type = LayerEditType.Image,
            Id = Guid.NewGuid().ToString("n")[..8],
            ImageBlobName = blobName,
            ImageSource = CoverImageSource.Generated, // the ✨AI Pictures pick
        }), coalesce: false);
        // This selects the appended layer, but only if _layers already holds the edit once
        // ApplyEdit returns.
        _selected = _layers.Count - 1;
    }

    // ─── Layer ops (§7.1) ───

    private void Select(int index)
    {
        _ = AuthState.IsLoggedIn;
        // No bounds check is done here and the index is stored as given. Each setter below reads
        // the layer through SelectedLayer and skips the edit when that is null.
        _selected = index;
        // Mobile (rev5 §21.2): selecting a layer reveals its inspector.
        _propsOpen = true;
    }

    private void AddLayer()
    {
        _ = AuthState.IsLoggedIn;
        // The cap counts every layer in _layers, whatever its type.
        if (_layers.Count >= MaxLayers)
            return;
        // The new text layer takes its initial text from the string localizer, so its wording
        // follows the current UI culture.
        ApplyEdit(s => s.Layers.Add(new LayerEdit
        {
            Kind = CoverLayerKind.Title,
            Text = L["CoverDesigner_NewLayerText"].Value,
        }), coalesce: false);
        _selected = _layers.Count - 1;
    }

    private void AddShape(CoverShapeKind kind)
    {
        _ = AuthState.IsLoggedIn;
        if (_layers.Count >= MaxLayers)
            return;
        ApplyEdit(s => s.Layers.Add(new LayerEdit
        {
            Type = LayerEditType.Shape,
            Id = Guid.NewGuid().ToString("n")[..8],
            Shape = kind,
        }), coalesce: false);
        _selected = _layers.Count - 1;
    }

    private void RemoveLayer(int index)
    {
        _ = AuthState.IsLoggedIn;
        if (index < 0 || index >= _layers.Count)
            return;
        ApplyEdit(s => s.Layers.RemoveAt(index), coalesce: false);
        // Clamping keeps the selection in range after the list shrinks. With 3 layers and layer 2
        // selected, removing layer 2 leaves selection 1; removing the only layer leaves -1.
        _selected = Math.Min(_selected, _layers.Count - 1);
    }

    private void MoveLayer(int index, int delta)
    {
        _ = AuthState.IsLoggedIn;
        // The two layers swap places: index 2 with delta -1 swaps layers 2 and 1, and the
        // selection follows to 1. A target outside the list cancels the move, so an end layer
        // cannot move past the end.
        var target = index + delta;
        if (index < 0 || index >= _layers.Count || target < 0 || target >= _layers.Count)
            return;
        ApplyEdit(s =>
        {
            (s.Layers[index], s.Layers[target]) = (s.Layers[target], s.Layers[index]);
        }, coalesce: false);
        _selected = target;
    }

    private void ToggleLayerHidden(int index)
    {
        _ = AuthState.IsLoggedIn;
        if (index < 0 || index >= _layers.Count)
            return;
        // The flip is read from the state being edited inside the lambda, not from a value
        // captured beforehand.
        ApplyEdit(s => s.Layers[index].Hidden = !s.Layers[index].Hidden, coalesce: false);
    }

    private void ToggleLayerLocked(int index)
    {
        _ = AuthState.IsLoggedIn;
        if (index < 0 || index >= _layers.Count)
            return;
        ApplyEdit(s => s.Layers[index].Locked = !s.Layers[index].Locked, coalesce: false);
    }

    private void DuplicateLayer(int index)
    {
        _ = AuthState.IsLoggedIn;
        if (index < 0 || index >= _layers.Count)
            return;
        if (_layers.Count >= MaxLayers)
            return; // the copy costs a slot
        ApplyEdit(s =>
        {
            var copy = s.Layers[index].Clone();
            copy.Id = Guid.NewGuid().ToString("n")[..8]; // distinct id — template tokens resolve by id
            // The copy goes directly after the original in the list, and the selection then moves
            // to the copy.
            s.Layers.Insert(index + 1, copy);
        }, coalesce: false);
        _selected = index + 1;
    }

    private void SetLayerName(int index, string? value)
    {
        if (index < 0 || index >= _layers.Count)
            return;
        // Blank or whitespace names are stored as null. Any other value is stored unchanged,
        // surrounding spaces included.
        var trimmed = string.IsNullOrWhiteSpace(value) ? null : value;
        ApplyEdit(s => s.Layers[index].Name = trimmed, coalesce: true);
    }

    // ─── Z-order list drag (rev5 §13.7) ───

    private void BeginLayerDrag(int index)
    {
        _ = AuthState.IsLoggedIn;
        // Only the source index is remembered; nothing is edited until a drop.
        _dragSourceIndex = index;
    }

    /// <summary>`ondrop` on any row — moves the dragged layer to <paramref name="targetIndex"/>.</summary>
    private void DropLayerDrag(int targetIndex)
    {
        _ = AuthState.IsLoggedIn;
        var from = _dragSourceIndex;
        // The source is cleared before any check, so a drop without a matching start, or a second
        // drop, does nothing.
        _dragSourceIndex = null;
        if (!from.HasValue)
            return;
        ReorderLayer(from.Value, targetIndex);
    }

    /// <summary>
    /// Clears a drag that ended without a drop on a row, so a later drop cannot reuse the old
    /// source.
    /// </summary>
    private void EndLayerDrag() => _dragSourceIndex = null;

    /// <summary>
    /// Moves the layer at <paramref name="fromIndex"/> to <paramref name="toIndex"/>.
    /// </summary>
    private void ReorderLayer(int fromIndex, int toIndex)
    {
        if (fromIndex < 0 || fromIndex >= _layers.Count)
            return;
        if (toIndex < 0 || toIndex >= _layers.Count)
            return;
        // Dropping a row on itself records no edit.
        if (fromIndex == toIndex)
            return;
        ApplyEdit(s =>
        {
            // Remove-then-insert moves the item rather than swapping it. From 0 to 2, [A,B,C,D]
            // becomes [B,C,D] and then [B,C,A,D]; from 3 to 1, it becomes [A,B,C] and then
            // [A,D,B,C]. Either way the item ends at toIndex.
            var item = s.Layers[fromIndex];
            s.Layers.RemoveAt(fromIndex);
            s.Layers.Insert(toIndex, item);
        }, coalesce: false);
        _selected = toIndex; // the dragged layer keeps the rail highlight
    }

    // ─── Text content (§7.1 — text layers only) ───

    private void SetText(string? value)
    {
        if (SelectedLayer is null)
            return;
        // The index is copied before ApplyEdit, so the lambda edits the layer selected at call
        // time even if _selected changes before the lambda runs; the setters below repeat this.
        // Null text is stored as an empty string.
        var i = _selected;
        ApplyEdit(s => s.Layers[i].Text = value ?? string.Empty, coalesce: true);
    }

    // ─── Typography edits (§7.1 — text layers only) ───

    private void SetFont(string? value)
    {
        if (SelectedLayer is null || value is null)
            return;
        var i = _selected;
        // A dropdown pick is a discrete event, not a gesture — no merge window.
        ApplyEdit(s => s.Layers[i].Font = value, coalesce: false);
    }

    private void SetColour(string? value)
    {
        // Blank colours are ignored, so clearing the colour input leaves the stored colour in
        // place.
        if (SelectedLayer is null || string.IsNullOrWhiteSpace(value))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].Color = value, coalesce: false);
    }

    private void SetBold(bool value)
    {
        // WithSelectedLayer supplies the checked index, standing in for the null check and index
        // copy the other setters write out.
        WithSelectedLayer(i =>
            ApplyEdit(s => s.Layers[i].Bold = value, coalesce: false));
    }

    private void SetItalic(bool value)
    {
        WithSelectedLayer(i =>
            ApplyEdit(s => s.Layers[i].Italic = value, coalesce: false));
    }

    private void SetUnderline(bool value)
    {
        WithSelectedLayer(i =>
            ApplyEdit(s => s.Layers[i].Underline = value, coalesce: false));
    }

    private void SetShadowOn(bool value)
    {
        WithSelectedLayer(i =>
            ApplyEdit(s => s.Layers[i].ShadowOn = value, coalesce: false));
    }

    private void SetStrokeOn(bool value)
    {
        WithSelectedLayer(i =>
            ApplyEdit(s => s.Layers[i].StrokeOn = value, coalesce: false));
    }

    private void WithSelectedLayer(Action<int> action)
    {
        // Runs the action with the current selection only when SelectedLayer is not null;
        // otherwise the call is dropped.
        if (SelectedLayer is null)
            return;
        action(_selected);
    }

    // ─── Alignment (rev5 §11.3) + the wizard-reviewed renderer sliders ───

    /// <summary>Segmented Left/Centre/Right control — a discrete pick, one click.</summary>
    private void SetAlign(string? value)
    {
        if (SelectedLayer is null || !Enum.TryParse<CoverTextAlign>(value, out var align))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].Align = align, coalesce: false);
    }

    /// <summary>Size slider: external percent ⇆ the stored fraction of the cover width (§16.3).</summary>
    private void SetSizePct(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        // Example: a slider value of "8" stores 0.08.
        ApplyEdit(s => s.Layers[i].SizePct = pct / 100.0, coalesce: true);
    }

    /// <summary>Rotation slider: whole degrees (−180…+180), unit-free on the wire.</summary>
    private void SetRotation(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var degrees))
            return;
        var i = _selected;
        // Degrees are stored unscaled, and no range is enforced here.
        ApplyEdit(s => s.Layers[i].Rotation = degrees, coalesce: true);
    }

    // ─── Drop shadow (rev5 §11.3 — the swatch pick keeps the stored alpha) ───

    private void SetShadowColour(string? value)
    {
        if (SelectedLayer is null || string.IsNullOrWhiteSpace(value))
            return;
        var i = _selected;
        // The picked colour is joined with the alpha part taken from the stored shadow colour,
        // which AlphaOf reads inside the lambda from the state being edited. Changing the swatch
        // therefore keeps the transparency the shadow already had.
        ApplyEdit(s =>
            s.Layers[i].ShadowColor = value + AlphaOf(s.Layers[i].ShadowColor),
            coalesce: false);
    }

    /// <summary>Blur slider: external percent ⇆ the stored fraction of the rendered width.</summary>
    private void SetShadowBlur(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        // Example: "4" stores 0.04.
        ApplyEdit(s => s.Layers[i].ShadowBlurPct = pct / 100.0, coalesce: true);
    }

    // ─── Stroke (rev5 §11.3) ───

    private void SetStrokeColour(string? value)
    {
        if (SelectedLayer is null || string.IsNullOrWhiteSpace(value))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].StrokeColor = value, coalesce: false);
    }

    /// <summary>Thickness slider: external thousandths ⇆ the stored fraction of the rendered width.</summary>
    private void SetStrokeWidth(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var thousandths))
            return;
        var i = _selected;
        // This divides by 1000, not 100: a slider value of "15" stores 0.015.
        ApplyEdit(s => s.Layers[i].StrokeWidthPct = thousandths / 1000.0, coalesce: true);
    }

    // ─── Background fill (rev5 §11.4 — a coloured band BEHIND the words) ───

    /// <summary>Segmented None/Solid/Gradient control — a discrete pick, one click.</summary>
    private void SetFillKind(string? value)
    {
        if (SelectedLayer is null || !Enum.TryParse<CoverFillKind>(value, out var kind))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FillKind = kind, coalesce: false);
    }

    private void SetFillColour(string? value)
    {
        if (SelectedLayer is null || string.IsNullOrWhiteSpace(value))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FillColor = value, coalesce: false);
    }

    private void SetFillGradientType(string? value)
    {
        if (SelectedLayer is null || !Enum.TryParse<CoverGradientType>(value, out var type))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FillGradientType = type, coalesce: false);
    }

    private void SetFillGradientAngle(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var degrees))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FillGradientAngle = degrees, coalesce: true);
    }

    private void SetFillGradientStopColour(int index, string? value)
    {
        // The pattern match both checks the selection and yields the stop list used for the bound,
        // with the same uint cast as the background stops.
        if (SelectedLayer is not LayerEdit layer || string.IsNullOrWhiteSpace(value)
            || (uint)index >= (uint)layer.FillGradientStops.Count)
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FillGradientStops[index].Color = value, coalesce: false);
    }

    private void SetFillGradientStopPos(int index, string? value)
    {
        if (SelectedLayer is not LayerEdit layer || !TryPercent(value, out var pct)
            || (uint)index >= (uint)layer.FillGradientStops.Count)
            return;
        var i = _selected;
        // Example: "50" stores 0.5, the middle of the band's gradient.
        ApplyEdit(s => s.Layers[i].FillGradientStops[index].Pos = pct / 100.0, coalesce: true);
    }

    private void AddFillGradientStop()
    {
        if (SelectedLayer is not LayerEdit layer || layer.FillGradientStops.Count >= MaxGradientStops)
            return;
        var i = _selected;
        // New stops get the same defaults as background stops, white at 1.0, and MaxGradientStops
        // caps them.
        ApplyEdit(s => s.Layers[i].FillGradientStops.Add(
            new GradientStopEdit { Color = "#FFFFFF", Pos = 1.0 }), coalesce: false);
    }

    private void RemoveFillGradientStop(int index)
    {
        if (SelectedLayer is not LayerEdit layer
            || layer.FillGradientStops.Count <= MinGradientStops
            || (uint)index >= (uint)layer.FillGradientStops.Count)
            return; // a gradient stays ≥2 stops
        var i = _selected;
        // The guard above refuses removal at MinGradientStops, a wrong selection or an index
        // outside the stop list.
        ApplyEdit(s => s.Layers[i].FillGradientStops.RemoveAt(index), coalesce: false);
    }

    /// <summary>Corner-roundness slider: external percent ⇆ the stored 0…50 fraction.</summary>
    private void SetCornerRadiusPct(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        // Example: a slider value of "25" stores 0.25. The 0…50 range is not enforced here.
        ApplyEdit(s => s.Layers[i].CornerRadiusPct = pct / 100.0, coalesce: true);
    }

    // ─── Shape-specific properties (rev5 §13.3) — only for shape layers ───

    /// <summary>A bare Star's point count — the API clamps to 3…12; a value that does
    /// not parse is ignored here.</summary>
    private void SetPoints(string? value)
    {
        // Not a percent: int.TryParse rejects a value like "5.5", so the stored count is always
        // whole.
        if (SelectedLayer is null || !int.TryParse(value, out var points))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].Points = points, coalesce: true);
    }

    /// <summary>A bare Polygon's side count (API: 3…12).</summary>
    private void SetSides(string? value)
    {
        if (SelectedLayer is null || !int.TryParse(value, out var sides))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].Sides = sides, coalesce: true);
    }

    // ─── Layer transparency (rev5 §11.2 — per layer, any kind) ───

    private void SetOpacity(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        // Example: "60" stores 0.6.
        ApplyEdit(s => s.Layers[i].Opacity = pct / 100.0, coalesce: true);
    }

    // ─── Logo panel (§7.1 — always present, author toggles it off) ───

    private void SetLogoCorner(string? value)
    {
        if (Enum.TryParse<CoverLogoCorner>(value, out var corner))
            ApplyEdit(s => s.LogoCorner = corner, coalesce: false);
    }

    private void SetLogoHidden(bool value)
    {
        // Premium only — badge-free covers are a paid perk.
        if (!_authorIsPremium)
            return;
        ApplyEdit(s => s.LogoHidden = value, coalesce: false);
    }

    private async Task HandleBackgroundUploadAsync(InputFileChangeEventArgs e)
    {
        _uploadError = null;
        var file = e.File;
        // 5L * 1024 * 1024 is 5,242,880 bytes. This check uses the browser-reported size before
        // any bytes are read, and the same limit is passed to OpenReadStream below.
        if (file.Size > 5L * 1024 * 1024)
        {
            _uploadError = L["PublishCover_FileTooLarge"];
            return;
        }

        // Setting the flag and rendering before the first await lets the busy state show while the
        // file is copied and sent.
        _uploading = true;
        await InvokeAsync(StateHasChanged);
        CoverUploadResult result;
        try
        {
            _ = AuthState.IsLoggedIn; // ensure AuthState is initialised on Blazor Server SignalR thread
            using var buffered = new MemoryStream();
            // InputFile streams only during OnChange — copy it out now rather than handing
            // the API client a stream that may be torn down mid-upload.
            await using (var stream = file.OpenReadStream(5L * 1024 * 1024))
            {
                await stream.CopyToAsync(buffered);
            }
            // Rewinds the buffer after copying; otherwise the API client would start reading at
            // the end and find no bytes.
            buffered.Position = 0;

            result = await ApiClient.UploadCoverDesignBackgroundAsync(Id, buffered, file.Name);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex,
                "CoverDesigner: buffering the background file failed for story {StoryId} file {FileName} type={ExceptionType}.",
                Id, file.Name, ex.GetType().Name);
            // Any exception while reading, copying or uploading becomes a result with code
            // "unexpected" and status 0. The mapper turns that code into the storage message, and
            // the log gets no auth hint.
            result = new CoverUploadResult(null, "unexpected", 0);
        }
        finally
        {
            _uploading = false;
        }

        // Success is judged only by a non-empty CoverUrl; every other result takes the error
        // branch, whatever its code.
        if (!string.IsNullOrEmpty(result.CoverUrl))
        {
            ApplyEdit(s =>
            {
                s.BgKind = CoverBackgroundKind.Upload;
                s.BgBlobName = result.CoverUrl; // a blobName, resolved when the upload succeeds
            }, coalesce: false);
        }
        else
        {
            // The mapper checks the status before the code: a 401 or 403 yields the session
            // message whatever the error code says. Otherwise, codes it does not list fall back to
            // the generic background failure text.
            _uploadError = BackgroundUploadErrorMessage(result);
            Logger.LogWarning(
                "CoverDesigner: background upload failed for story {StoryId} file {FileName} error={ErrorCode} status={Status}.{AuthHint}",
                Id, file.Name, result.ErrorCode, result.StatusCode, BearerHintFor(result.StatusCode));
        }
        // A second render picks up the cleared busy flag and either the new background or the
        // error.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Extra log hint when the API rejected the request as unauthenticated.</summary>
    private static string BearerHintFor(int statusCode) =>
        statusCode is 401 or 403
            ? " Auth-rejected — check WebBearerTokenHandler (no token reached the API)."
            : string.Empty;

    /// <summary>
    /// Maps the API's upload verdict to a localized message (file-upload-contract §3.5).
    /// </summary>
    private string BackgroundUploadErrorMessage(CoverUploadResult result) => result.StatusCode switch
    {
        // Session expired on the stored JWT — route the author to sign in again.
        401 or 403 => L["PublishCover_UploadError_Session"].Value,
        _ => result.ErrorCode switch
        {
            "file_too_large" => L["PublishCover_UploadError_TooLarge"].Value,
            "invalid_format" => L["PublishCover_UploadError_Format"].Value,
            "image_too_small" => L["PublishCover_UploadError_TooSmall"].Value,
            "image_too_large" => L["PublishCover_UploadError_TooLarge_Pixels"].Value,
            "cover_blocked_by_content_safety" => L["PublishCover_UploadError_ContentBlocked"].Value,
            "not_a_draft" => L["PublishCover_UploadError_NotDraft"].Value,
            "storage_error" or "unexpected" => L["PublishCover_UploadError_Storage"].Value, // §3.6/§3.7
            "network" => L["PublishCover_UploadError_Network"].Value, // §3.9 — request-never-finished
            _ => L["CoverDesigner_Bg_UploadFailed"].Value,
        },
    };

    // ─── Image layers (UseCandidateAsImageLayer is above) ───

    private async Task AddImageAsync(InputFileChangeEventArgs e)
    {
        _ = AuthState.IsLoggedIn;
        _imageUploadError = null;
        // Eight image layers is the cap here as well. An over-limit pick returns before the size
        // check and sets no error.
        if (ImageLayerCount >= 8)
            return;
        var file = e.File;
        // The limit is 10,485,760 bytes, twice the background limit; the same figure bounds
        // OpenReadStream below.
        if (file.Size > 10L * 1024 * 1024)
        {
            _imageUploadError = L["PublishCover_FileTooLarge"];
            return;
        }

        _uploadingImage = true;
        await InvokeAsync(StateHasChanged);
        CoverDesignImageUploadResult? result;
        try
        {
            using var buffered = new MemoryStream();
            // InputFile streams only during OnChange — copy it out now rather than handing
            // the API client a stream that may be torn down mid-upload.
            await using (var stream = file.OpenReadStream(10L * 1024 * 1024))
            {
                await stream.CopyToAsync(buffered);
            }
            buffered.Position = 0;

            // Unlike the background upload, this call also sends the browser-reported content
            // type.
            result = await ApiClient.UploadCoverDesignImageAsync(
                Id, buffered, file.Name, file.ContentType);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex,
                "CoverDesigner: buffering the image-layer file failed for story {StoryId} file {FileName} type={ExceptionType}.",
                Id, file.Name, ex.GetType().Name);
            // A null result is treated like a failed one, and the else branch below reports it.
            result = null;
        }
        finally
        {
            _uploadingImage = false;
        }

        // Success needs a non-null Payload. The new layer is marked as an upload and selected,
        // with the same dependence on _layers as the candidate path.
        if (result?.Payload is not null)
        {
            ApplyEdit(s => s.Layers.Add(new LayerEdit
            {
                Type = LayerEditType.Image,
                Id = Guid.NewGuid().ToString("n")[..8],
                ImageBlobName = result.Payload.BlobName,
                ImageSource = CoverImageSource.Upload, // a FILE from the author — never library/generated
            }), coalesce: false);
            _selected = _layers.Count - 1;
        }
        else
        {
            _imageUploadError = L["CoverDesigner_Image_UploadFailed"];
            // A null result logs status 0 with no auth hint. Every failure shows the same fixed
            // message, unlike the per-code mapping for backgrounds.
            Logger.LogWarning(
                "CoverDesigner: image layer upload failed for story {StoryId} file {FileName} error={ErrorCode} status={Status}.{AuthHint}",
                Id, file.Name, result?.ErrorCode, result?.StatusCode ?? 0, BearerHintFor(result?.StatusCode ?? 0));
        }
        await InvokeAsync(StateHasChanged);
    }

    // ─── Chosen-image edits (§7.1 — image layers only) ───

    private void SetImageFit(string? value)
    {
        if (SelectedLayer is null || !Enum.TryParse<CoverImageFit>(value, out var fit))
            return;
        var i = _selected;
        // An enum pick is discrete, so it does not coalesce.
        ApplyEdit(s => s.Layers[i].ImageFit = fit, coalesce: false);
    }

    private void SetFilterBrightness(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        // Brightness, contrast, saturation and blur store the slider percent as a fraction, so
        // "120" stores 1.2.
        ApplyEdit(s => s.Layers[i].FilterBrightness = pct / 100.0, coalesce: true);
    }

    private void SetFilterContrast(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FilterContrast = pct / 100.0, coalesce: true);
    }

    private void SetFilterSaturation(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        ApplyEdit(s => s.Layers[i].FilterSaturation = pct / 100.0, coalesce: true);
    }

    private void SetFilterHue(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var degrees))
            return;
        var i = _selected;
        // Hue is stored in whole degrees without scaling, unlike its neighbours.
        ApplyEdit(s => s.Layers[i].FilterHueDeg = degrees, coalesce: true);
    }

    private void SetFilterBlur(string? value)
    {
        if (SelectedLayer is null || !TryPercent(value, out var pct))
            return;
        var i = _selected;
        // Example: "3" stores 0.03.
        ApplyEdit(s => s.Layers[i].FilterBlurPct = pct / 100.0, coalesce: true);
    }
}
