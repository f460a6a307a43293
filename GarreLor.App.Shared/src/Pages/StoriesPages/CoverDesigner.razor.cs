using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Layout;
using GarreLor.CoverDesign.Model;

namespace GarreLor.App.Shared.Pages.StoriesPages
{
    /// <summary>
    /// Cover designer — a layered editor that composes a cover design spec
    /// (gradient/image background + text layers) on the author's story.
    /// </summary>
    [Route("/write/{Id:int}/publish/cover/designer")]
    [Layout(typeof(DesignerLayout))]
    public partial class CoverDesigner : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Hex colour used as the background fill when no other colour is chosen.
        /// </summary>
        private const string DefaultBackgroundColour = "#1B1033";
        /// <summary>
        /// Caps the number of layers a single design may hold.
        /// </summary>
        private const int MaxLayers = 40;
        /// <summary>
        /// A gradient needs at least two stops to blend between; four is the upper bound on stops.
        /// </summary>
        private const int MinGradientStops = 2;
        private const int MaxGradientStops = 4;

        // --- loading / error state ---
        private bool _loaded;
        private bool _saving;
        private string _error;

        private bool _restoring;

        // --- upload state ---
        private bool _uploading;
        private bool _uploadingImage;
        private string _uploadError;
        private string _imageUploadError;
        private bool _previewError;

        // --- legacy migration notice ---
        private string _backgroundResetNotice;

        // --- background / gradient state ---

        /// <summary>Blob name of the spec's image background; null for a gradient background.</summary>
        private string _bgBlobName;
        private CoverGradientType _bgGradientType = CoverGradientType.Linear;

        /// <summary>Angle in degrees of the gradient.</summary>
        private double _bgGradientAngle;

        // --- prompt state ---
        private bool _promptUseCategory;
        private string _promptCustom;

        // --- branding logo state ---
        private CoverLogoVariant _logoVariant;
        private bool _logoHidden;

        // --- custom-stop drag state (not part of the spec) ---
        private int? _dragSourceIndex;

        private bool _authorIsPremium;

        // --- cover status / regenerate polling state ---

        /// <summary>URL of the server-side cover for the story being edited, null when none exists yet.</summary>
        private string _currentCoverUrl;

        /// <summary>True while a regenerate request is in flight or being polled.</summary>
        private bool _generating;

        /// <summary>Regenerate rounds still available for the story after the last response.</summary>
        private int _roundsRemaining;

        private System.Threading.Timer _pollTimer;
        private System.Threading.CancellationTokenSource _pollCts;
        private DateTime _pollStartedUtc;

        /// <summary>
        /// Polling checks every 2 seconds; the 300-second cap bounds a single regenerate wait to
        /// about 150 rounds of polling.
        /// </summary>
        private const int PollIntervalMs = 2000;
        private const int PollMaxSeconds = 300;

        // --- live preview state ---

        /// <summary>Debounce timer for the live preview.</summary>
        private System.Threading.Timer _previewTimer;
        private System.Threading.CancellationTokenSource _previewCts;

        /// <summary>Data URL of the most recent preview render; null until the first render lands.</summary>
        private string _previewDataUrl;
        private bool _previewPending;

        /// <summary>
        /// Path of the JavaScript module imported for canvas work; it has to match the static asset
        /// path of this shared library.
        /// </summary>
        private const string ModulePath = "./_content/GarreLor.App.Shared/js/cover-designer.js";

        private ElementReference _canvasRef;
        private DotNetObjectReference<CoverDesigner> _selfRef;
        private IJSObjectReference _module;
        private bool _jsWired;
        /// <summary>
        /// Error code compared against server responses to detect that the spec's background image
        /// can no longer be found.
        /// </summary>
        private const string BackgroundMissingCode = "background_missing";

        /// <summary>
        /// Edits beyond 50 recorded steps are not kept for undo; coalesced edits count as one step.
        /// </summary>
        private const int MaxUndoDepth = 50;

        /// <summary>True when the last recorded edit was coalesced with the one before it.</summary>
        private bool _lastEditWasCoalesced;

        // --- keyboard shortcuts ---

        /// <summary>Arrow-key nudge step in normalized coordinates (0..1).</summary>
        private const double NudgeStep = 0.002;

        /// <summary>Arrow-key nudge step with Shift.</summary>
        private const double NudgeStepCoarse = 0.02;

        // --- leave / lose-changes confirm ---
        private bool _showLeaveConfirm;
        private string _pendingNavigationUri;
        /// <summary>
        /// Lets one navigation through without the lose-changes confirm, so an approved leave does
        /// not raise the prompt again.
        /// </summary>
        private bool _navigationGuardBypassed;

        /// <summary>True when an unsaved local snapshot was found on load and the author hasn't yet picked Restore or Discard.</summary>
        private bool _showRestoreBanner;

        /// <summary>JSON of the unsaved local spec snapshot found on load.</summary>
        private string _localSnapshotJson;
        /// <summary>
        /// Keeps a failed local snapshot write from being reported more than once.
        /// </summary>
        private bool _localSnapshotFailureReported;

        /// <summary>localStorage key under which the in-progress spec snapshot is persisted.</summary>
        private const string LocalSnapshotBridge = "garreLorCoverDesignerDraft";
    }
}
