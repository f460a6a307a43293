/*
 * Drives the profile page where a signed-in writer manages pen names. It loads the list once after
 * the first render and edits it through a create/edit dialog and a delete confirmation dialog. It
 * also uploads avatars and restores pen names marked for deletion. What the page shows is decided
 * by the flags _featureDisabled, _isLoading, _isLoggedIn and _legalNameRequired. After each
 * successful API call the in-memory _penNames list is patched in place rather than fetched again.
 * Dialogs are opened and closed through the JavaScript garrelorDialog functions, passing the
 * stored element references.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

[Route("/profile/pen-names")]
public partial class PenNames : IDisposable
{
    [Inject] private IGarreLorApiClient Api { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IStringLocalizer<PseudonymsResource> L { get; set; } = null!;
    [Inject] private ILogger<PenNames> Logger { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Set only in OnInitialized when the feature flag is off. It also stops OnAfterRenderAsync
    /// from calling the API at all.
    /// </summary>
    private bool _featureDisabled;
    /// <summary>
    /// Starts true so the first render shows the loading state until LoadAsync finishes. A disabled
    /// feature clears it immediately instead.
    /// </summary>
    private bool _isLoading = true;
    private bool _isLoggedIn;
    /// <summary>
    /// Set when the profile lacks a first or last name, either by the completion check in LoadAsync
    /// or by a LegalNameRequired save refusal. Nothing in this component sets it back to false.
    /// </summary>
    private bool _legalNameRequired;
    private string? _globalError;

    /// <summary>
    /// Local copy of the writer's pen names. Save, avatar upload, delete and restore replace
    /// entries here so the page updates without another fetch.
    /// </summary>
    private List<PseudonymDto> _penNames = new();

    // Editor dialog state
    private ElementReference _editorDialog;
    /// <summary>
    /// Null means the editor creates a new pen name; non-null means it edits this one. SaveAsync
    /// and HandleAvatarChangeAsync both branch on it.
    /// </summary>
    private PseudonymDto? _editingPseudonym;
    private EditorFormModel _form = new();
    /// <summary>
    /// Shared by SaveAsync and the avatar upload, which both return early while it is set. The
    /// editor backdrop click is also ignored so the dialog cannot close mid-request.
    /// </summary>
    private bool _isSaving;
    private string? _dialogError;
    /// <summary>
    /// Reason from the last refused save, reset to None whenever the editor opens, closes or starts
    /// a save.
    /// </summary>
    private PseudonymSaveFailure _dialogFailure;

    // Delete confirmation dialog state
    private ElementReference _deleteDialog;
    /// <summary>
    /// The pen name awaiting confirmation; ConfirmDeleteAsync does nothing while it is null.
    /// </summary>
    private PseudonymDto? _pendingDelete;

    protected override void OnInitialized()
    {
        if (!Flags.PseudonymsEnabled)
        {
            _featureDisabled = true;
            _isLoading = false;
        }
    }

    /// <summary>
    /// Runs the load once per component instance, after the first render, and only when the feature
    /// is enabled.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || _featureDisabled)
            return;

        // Ensure auth state is initialized before making API calls
        _ = AuthState.IsLoggedIn;
        await LoadAsync();
    }

    /// <summary>
    /// Checks run in order: login, then profile completion, then the list fetch. Each early exit
    /// clears _isLoading and re-renders, and the finally block re-renders once more on every path.
    /// </summary>
    private async Task LoadAsync()
    {
        _isLoading = true;
        _globalError = null;
        // Renders the loading state before the awaits below.
        StateHasChanged();

        try
        {
            _ = AuthState.IsLoggedIn; // ensure hydrated
            _isLoggedIn = AuthState.IsLoggedIn;
            if (!_isLoggedIn)
            {
                _isLoading = false;
                StateHasChanged();
                return;
            }

            var completion = await Api.GetProfileCompletionStatusAsync();
            // A null completion result skips the gate and falls through to loading the list. Only
            // a returned result with a blank first or last name, such as FirstName "  ", blocks
            // it.
            if (completion is not null
                && (string.IsNullOrWhiteSpace(completion.FirstName)
                    || string.IsNullOrWhiteSpace(completion.LastName)))
            {
                _legalNameRequired = true;
                _isLoading = false;
                StateHasChanged();
                return;
            }

            _ = AuthState.IsLoggedIn;
            var penNames = await Api.GetMyPseudonymsAsync();
            // Materialized into a List so later actions can find entries by index and replace
            // them.
            _penNames = penNames.ToList();
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is logged at debug level, transient network failures as a warning and
            // anything else as an error. All three set the same page-level message.
            Logger.LogDebug(ex, "Pen-name load was cancelled by the transport; not an error.");
            _globalError = L["PenNames_Error_SaveFailed"];
        }
        catch (Exception ex) when (TransientNetworkFailure.IsTransient(ex))
        {
            Logger.LogWarning(ex, "Failed to load pen names: the API could not be reached.");
            _globalError = L["PenNames_Error_SaveFailed"];
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load pen names.");
            _globalError = L["PenNames_Error_SaveFailed"];
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    // ── Create / Edit dialog ──────────────────────────────────────────────

    private async Task OpenCreateDialogAsync()
    {
        // Resets all editor state so no values or refusal from a previous edit carry into a new
        // pen name.
        _editingPseudonym = null;
        _form = new EditorFormModel();
        _dialogError = null;
        _dialogFailure = PseudonymSaveFailure.None;
        await Js.InvokeVoidAsync("garrelorDialog.show", _editorDialog);
    }

    private async Task OpenEditDialogAsync(PseudonymDto pen)
    {
        _editingPseudonym = pen;
        // The form gets copies of the fields, so typing in the dialog does not alter the listed
        // entry until a save succeeds.
        _form = new EditorFormModel
        {
            Name = pen.Name,
            Slug = pen.Slug,
            Bio = pen.Bio
        };
        _dialogError = null;
        _dialogFailure = PseudonymSaveFailure.None;
        await Js.InvokeVoidAsync("garrelorDialog.show", _editorDialog);
    }

    private async Task CloseEditorDialog()
    {
        await Js.InvokeVoidAsync("garrelorDialog.close", _editorDialog);
        _editingPseudonym = null;
        _form = new EditorFormModel();
        _dialogError = null;
        _dialogFailure = PseudonymSaveFailure.None;
    }

    private async Task HandleEditorBackdropClick()
    {
        if (_isSaving)
            return;
        await CloseEditorDialog();
    }

    /// <summary>
    /// Name and slug must be non-blank; bio may be empty. All three are trimmed before sending, so
    /// " Ann " is sent as "Ann".
    /// </summary>
    private async Task SaveAsync()
    {
        if (_isSaving)
            return;

        if (string.IsNullOrWhiteSpace(_form.Name) || string.IsNullOrWhiteSpace(_form.Slug))
        {
            _dialogError = L["PenNames_Error_SaveFailed"];
            return;
        }

        _isSaving = true;
        _dialogError = null;
        _dialogFailure = PseudonymSaveFailure.None;
        // Re-renders so the saving state shows before the network call.
        StateHasChanged();

        try
        {
            _ = AuthState.IsLoggedIn;
            if (_editingPseudonym is null)
            {
                var dto = new CreatePseudonymDto(_form.Name.Trim(), _form.Slug.Trim(), _form.Bio.Trim());
                var result = await Api.CreatePseudonymAsync(dto);
                if (!result.Succeeded)
                {
                    ShowSaveRefusal(result);
                    return;
                }
                // A create that succeeds but returns no DTO adds nothing to the list. It leaves
                // the dialog open with the generic error.
                if (result.Dto is null)
                {
                    _dialogError = L["PenNames_Error_SaveFailed"];
                    return;
                }
                _penNames.Add(result.Dto);
            }
            else
            {
                _ = AuthState.IsLoggedIn;
                var dto = new UpdatePseudonymDto(_form.Name.Trim(), _form.Slug.Trim(), _form.Bio.Trim());
                var result = await Api.UpdatePseudonymAsync(_editingPseudonym.Id, dto);
                if (!result.Succeeded)
                {
                    ShowSaveRefusal(result);
                    return;
                }
                // The entry is rebuilt locally from the trimmed form values, keeping other fields
                // such as AvatarUrl from the existing record. If the id is no longer in the list,
                // nothing changes.
                var idx = _penNames.FindIndex(p => p.Id == _editingPseudonym.Id);
                if (idx >= 0)
                    _penNames[idx] = _penNames[idx] with
                    {
                        Name = _form.Name.Trim(),
                        Slug = _form.Slug.Trim(),
                        Bio = _form.Bio.Trim()
                    };
            }

            // Reached only on success; refusals and errors return earlier and keep the dialog open
            // with its message.
            await CloseEditorDialog();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to save pen name.");
            _dialogError = L["PenNames_Error_SaveFailed"];
        }
        finally
        {
            _isSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Surfaces a refused save. A refusal is not a failure: each reason has its
    /// own sentence so the writer can tell a reserved slug from a rejected
    /// name, and a missing legal name gets a route to the fix rather than a
    /// dead form. When legal names turn out to be on, the page also swaps to
    /// the gate so the writer cannot fill the form twice and fail twice.
    /// </summary>
    private void ShowSaveRefusal(PseudonymSaveResult result)
    {
        _dialogFailure = result.Failure;
        // Any failure value not listed, including None, falls back to the generic save message.
        _dialogError = result.Failure switch
        {
            PseudonymSaveFailure.LegalNameRequired => L["PenNames_Error_LegalNameRequired"],
            PseudonymSaveFailure.SlugTaken => L["PenNames_Error_SlugTaken"],
            PseudonymSaveFailure.LimitReached => L["PenNames_Error_LimitReached"],
            PseudonymSaveFailure.InvalidSlug => L["PenNames_Error_InvalidSlug"],
            PseudonymSaveFailure.NameRejected => L["PenNames_Error_NameRejected"],
            _ => L["PenNames_Error_SaveFailed"],
        };

        if (result.Failure == PseudonymSaveFailure.LegalNameRequired)
            _legalNameRequired = true;
    }

    /// <summary>
    /// Only works while editing an existing pen name, because the upload needs its id. It shares
    /// _isSaving with SaveAsync so the two cannot overlap.
    /// </summary>
    private async Task HandleAvatarChangeAsync(InputFileChangeEventArgs e)
    {
        if (_editingPseudonym is null || _isSaving)
            return;

        _isSaving = true;
        _dialogError = null;
        StateHasChanged();

        try
        {
            _ = AuthState.IsLoggedIn;
            var file = e.File;
            // The limit is 5 * 1024 * 1024 = 5,242,880 bytes; a larger file throws while reading
            // and ends in the catch as an avatar error. The file is buffered in memory and rewound
            // so the API reads it from the start.
            await using var stream = file.OpenReadStream(5 * 1024 * 1024);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            ms.Seek(0, SeekOrigin.Begin);

            var url = await Api.UploadPseudonymAvatarAsync(
                _editingPseudonym.Id,
                ms,
                file.Name,
                file.ContentType);

            // A null URL counts as a failed upload. On success, both the dialog's record and the
            // list entry get the new URL, since with creates a new instance each time.
            if (url is not null)
            {
                _editingPseudonym = _editingPseudonym with { AvatarUrl = url };
                var idx = _penNames.FindIndex(p => p.Id == _editingPseudonym.Id);
                if (idx >= 0)
                    _penNames[idx] = _penNames[idx] with { AvatarUrl = url };
            }
            else
            {
                _dialogError = L["PenNames_Error_AvatarFailed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to upload pen-name avatar.");
            _dialogError = L["PenNames_Error_AvatarFailed"];
        }
        finally
        {
            _isSaving = false;
            StateHasChanged();
        }
    }

    // ── Delete confirmation dialog ────────────────────────────────────────

    private async Task OpenDeleteConfirm(PseudonymDto pen)
    {
        _pendingDelete = pen;
        await Js.InvokeVoidAsync("garrelorDialog.show", _deleteDialog);
    }

    private async Task CloseDeleteDialog()
    {
        await Js.InvokeVoidAsync("garrelorDialog.close", _deleteDialog);
        _pendingDelete = null;
    }

    private async Task HandleDeleteBackdropClick()
    {
        await CloseDeleteDialog();
    }

    /// <summary>
    /// Deletion is a request, not a removal. The entry stays in the list with DeletionRequestedAt
    /// set to the current UTC time, which RestoreAsync clears again.
    /// </summary>
    private async Task ConfirmDeleteAsync()
    {
        if (_pendingDelete is null)
            return;

        try
        {
            _ = AuthState.IsLoggedIn;
            var ok = await Api.DeletePseudonymAsync(_pendingDelete.Id);
            if (!ok)
            {
                _globalError = L["PenNames_Error_DeleteFailed"];
                await CloseDeleteDialog();
                return;
            }

            var idx = _penNames.FindIndex(p => p.Id == _pendingDelete.Id);
            if (idx >= 0)
                _penNames[idx] = _penNames[idx] with { DeletionRequestedAt = DateTime.UtcNow };
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to request pen-name deletion.");
            _globalError = L["PenNames_Error_DeleteFailed"];
        }
        finally
        {
            await CloseDeleteDialog();
            StateHasChanged();
        }
    }

    // ── Restore ───────────────────────────────────────────────────────────

    private async Task RestoreAsync(PseudonymDto pen)
    {
        // Clears DeletionRequestedAt locally only after the server confirms. A false result or an
        // exception sets the page-level error and leaves the entry unchanged.
        try
        {
            _ = AuthState.IsLoggedIn;
            var ok = await Api.RestorePseudonymAsync(pen.Id);
            if (!ok)
            {
                _globalError = L["PenNames_Error_RestoreFailed"];
                return;
            }

            var idx = _penNames.FindIndex(p => p.Id == pen.Id);
            if (idx >= 0)
                _penNames[idx] = _penNames[idx] with { DeletionRequestedAt = null };
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to restore pen name.");
            _globalError = L["PenNames_Error_RestoreFailed"];
        }
        finally
        {
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        // No subscriptions to clean up.
    }

    /// <summary>Mutable form model for the editor dialog.</summary>
    private sealed class EditorFormModel
    {
        /// <summary>
        /// Defaults to empty strings so the Trim calls in SaveAsync work on a fresh form.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string Slug { get; set; } = string.Empty;
        public string Bio { get; set; } = string.Empty;
    }
}
