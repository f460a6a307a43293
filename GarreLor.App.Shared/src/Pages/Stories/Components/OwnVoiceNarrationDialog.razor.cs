using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Stories.Components;

/// <summary>
/// The own-voice narration dialog: the component loads the caller's own cloned voices, keeps only those with
/// <c>Status == "Ready"</c>, lets the user pick one, shows the <c>200</c>-credit cost notice, and on Confirm
/// asks the API to create a personal narration of the story with that voice.  When a narration is queued the
/// new <c>VoiceOverId</c> is handed to <c>OnQueued</c> and the dialog closes; an empty Ready-voice list shows
/// an inline empty-state with a "Create voice" link to <c>/profile/narration-voice</c>; any failure renders
/// an inline, localised error — the component never throws.
/// </summary>
/// <remarks>
/// A native <c>&lt;dialog&gt;</c> captured via an <c>ElementReference</c> is shown/closed imperatively through
/// the <c>garrelorDialog</c> JS helper, closed when the host clears <c>IsVisible</c>, and torn down on dispose.
/// </remarks>
public partial class OwnVoiceNarrationDialog : ComponentBase, IAsyncDisposable
{
   private const int OwnVoiceNarrationCredits = 200;
   private const string ReadyStatus = "Ready";

   /// <summary>The story whose narration is being personalised.</summary>
   [Parameter]
   public int StoryId { get; set; }

   /// <summary>The story's title, shown in the dialog's heading.</summary>
   [Parameter]
   public string StoryTitle { get; set; } = string.Empty;

   /// <summary>True while the dialog is open for a story, false when closed.</summary>
   [Parameter]
   public bool IsVisible { get; set; }

   /// <summary>Raised after a narration was queued, carrying the newly created <c>VoiceOverId</c>.</summary>
   [Parameter]
   public EventCallback<int> OnQueued { get; set; }

   /// <summary>Raised when the dialog closes itself (Cancel / Escape / backdrop) so the host can collapse <c>IsVisible</c>.</summary>
   [Parameter]
   public EventCallback OnClosed { get; set; }

   [Inject]
   private IGarreLorApiClient ApiClient { get; set; } = default!;

   [Inject]
   private IAuthState AuthState { get; set; } = default!;

   [Inject]
   private IStringLocalizer<StoriesResource> L { get; set; } = default!;

   [Inject]
   private IJSRuntime JS { get; set; } = default!;

   [Inject]
   private ILogger<OwnVoiceNarrationDialog> Logger { get; set; } = default!;

   private IReadOnlyList<AuthorVoiceDto> _voices = Array.Empty<AuthorVoiceDto>();
   private bool _loadingVoices;
   private int? _selectedVoiceId;
   private bool _submitting;
   private string? _error;

   /// <summary>The native <c>&lt;dialog&gt;</c> element opened via <c>showModal()</c>.</summary>
   private ElementReference _dialogRef;

   /// <summary>True while the native modal is open (showModal called, close() not yet called).</summary>
   private bool _modalOpen;

   /// <summary>Previous value of IsVisible — detects the false→true transition inside OnParametersSetAsync.</summary>
   private bool _wasVisible;

   /// <summary>Selecting a voice row sets the confirm action's enable predicate.</summary>
   private void SelectVoice(int voiceId)
   {
      // Setting the id re-enables Confirm, whose disabled predicate is "_selectedVoiceId is null
      // || _submitting"; nothing here checks that the id is still in _voices.
      _selectedVoiceId = voiceId;
   }

   /// <summary>
   /// Called by Blazor on every parameter set. Detects the closed→open transition on the IsVisible parameter:
   /// resets the per-open form state and reloads the Ready-voice list.
   /// </summary>
   protected override async Task OnParametersSetAsync()
   {
      // Only the closed-to-open edge resets state and reloads; later parameter sets while open
      // keep the selection, and an error set after a failed Confirm stays visible.
      if (IsVisible && !_wasVisible)
      {
         _selectedVoiceId = null;
         _error = null;
         _submitting = false;
         // Awaited before the first render of the open state is complete, so the list shows
         // "Loading" until this returns.
         await LoadVoicesAsync();
      }

      _wasVisible = IsVisible;
   }

   private async Task LoadVoicesAsync()
   {
      // Reset in finally so a failed load can never leave the dialog stuck on the loading text.
      _loadingVoices = true;

      try
      {
         var auth = AuthState.IsLoggedIn;
         var all = await ApiClient.GetAuthorVoicesAsync();

         // Only Ready voices are offered as a choice.
         _voices = (all ?? Array.Empty<AuthorVoiceDto>())
            .Where(v => string.Equals(v.Status, ReadyStatus, StringComparison.Ordinal))
            .ToList();
      }
      catch (Exception ex)
      {
         // Non-blocking: a load failure leaves the list empty so the empty state is rendered instead.
         Logger.LogWarning(ex, "OwnVoiceNarrationDialog: loading voices for story {StoryId} failed.", StoryId);
         // A failed fetch looks exactly like having no Ready voices: the empty state with the
         // create link is shown.
         _voices = Array.Empty<AuthorVoiceDto>();
      }
      finally
      {
         _loadingVoices = false;
      }
   }

   protected override async Task OnAfterRenderAsync(bool firstRender)
   {
      // Opening happens after render because showModal needs the element that _dialogRef points
      // to; _modalOpen stops repeated show calls on every later render.
      if (IsVisible && !_modalOpen)
      {
         // Open the native <dialog> as a modal.
         try
         {
            await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
            // Set only after a successful show, so a failed show is retried on the next render
            // while IsVisible stays true.
            _modalOpen = true;
         }
         catch (JSException)
         {
            // Best-effort: a failed show() must not crash the render loop.
         }
      }
      else if (!IsVisible && _modalOpen)
      {
         // Host cleared IsVisible: close the native dialog.
         try
         {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
         }
         catch (JSException)
         {
            // Best-effort: a failed close() must not crash the render loop.
         }

         // Cleared even when close() threw, so this branch runs at most once per open.
         _modalOpen = false;
      }
   }

   /// <summary>Native <c>&lt;dialog&gt;</c> close event (Escape / programmatic) → treated as "Close".</summary>
   private async Task HandleNativeClose()
   {
      // Cleared first because the browser has already closed the element; a later close call would
      // be redundant.
      _modalOpen = false;

      // The guard avoids raising OnClosed a second time when the host already set IsVisible to
      // false and this event came from that close.
      if (IsVisible)
      {
         await OnClosed.InvokeAsync();
      }
   }

   /// <summary>Backdrop click closes the dialog unless a submission is in flight.</summary>
   private async Task HandleBackdropClick()
   {
      // Backdrop and Cancel are both ignored mid-submit so the queued job cannot be orphaned from
      // its OnQueued callback.
      if (_submitting)
      {
         return;
      }

      await CloseAsync();
   }

   private async Task CloseAsync()
   {
      if (_submitting)
      {
         return;
      }

      await CloseModalAsync();
   }

   /// <summary>Idempotent native-dialog close + <see cref="OnClosed"/> — shared by the Close buttons, backdrop and post-Confirm teardown.</summary>
   private async Task CloseModalAsync()
   {
      if (_modalOpen)
      {
         try
         {
            // Closing the native dialog also raises its close event, which reaches
            // HandleNativeClose; _modalOpen is still true there, so its IsVisible guard is what
            // prevents a duplicate OnClosed only once the host has reacted.
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
         }
         catch (JSException)
         {
            // A failed close() must not crash the UI; the dialog is treated as closed regardless.
         }

         _modalOpen = false;
      }

      // Raised even when the modal was not open, so the host always gets a chance to clear
      // IsVisible.
      await OnClosed.InvokeAsync();
   }

   /// <summary>
   /// Confirm flow: guards on a non-null voice id + non-submitting; flips <c>_submitting = true</c>,
   /// calls <c>CreatePersonalNarrationAsync</c>; on non-null result invokes
   /// <see cref="OnQueued"/> with the <c>VoiceOverId</c> and closes the dialog; on null result sets a
   /// generic localised "could not queue" message; on a thrown exception wraps the message in the same
   /// localised text. Always resets <c>_submitting = false</c> and calls <c>StateHasChanged()</c>.
   /// </summary>
   private async Task ConfirmAsync()
   {
      // Double-click guard: a second Confirm during the await returns without a second paid
      // request.
      if (_selectedVoiceId is not int voiceId || _submitting)
      {
         return;
      }

      _submitting = true;
      _error = null;
      // Forces a render now so the spinner and disabled buttons appear before the API call awaits.
      StateHasChanged();

      try
      {
         var auth = AuthState.IsLoggedIn;
         var voiceOverId = await ApiClient.CreatePersonalNarrationAsync(StoryId, voiceId);

         // A null id means the server did not queue anything; only a real id is handed to the
         // host.
         if (voiceOverId is int queuedId)
         {
            // OnQueued runs before closing so the host receives the job while the dialog still
            // owns it.
            await OnQueued.InvokeAsync(queuedId);
            await CloseModalAsync();
            return;
         }

         // With an empty argument the localised message carries no detail for the plain "not
         // queued" case.
         _error = string.Format(L["OwnVoiceNarration_Failed"].Value, string.Empty);
      }
      catch (Exception ex)
      {
         // Non-blocking: an unexpected failure surfaces as an inline, localised message inside the open dialog.
         _error = string.Format(L["OwnVoiceNarration_Failed"].Value, ex.Message);
         Logger.LogWarning(ex, "OwnVoiceNarrationDialog: creating personal narration for story {StoryId} voice {VoiceId} failed.", StoryId, voiceId);
      }
      finally
      {
         // Reached also after a successful queue and close, so the closed dialog's state is reset
         // too.
         _submitting = false;
         StateHasChanged();
      }
   }

   /// <summary>Tear the open modal down cleanly (component removed while the native dialog stays open).</summary>
   public async ValueTask DisposeAsync()
   {
      if (_modalOpen)
      {
         try
         {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
         }
         catch
         {
            // element already gone — nothing to tear down
         }
      }
   }
}
