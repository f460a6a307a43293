/*
 * Holds the per-instance state of a routable Blazor page that is matched at /write, /write/{Id}
 * and /write/{Id}/{Section}. The int constraint means a non-numeric Id segment does not match the
 * last two routes. Because the class implements IAsyncDisposable, the framework calls its
 * DisposeAsync when the component is removed. The fields cover draft loading, separate metadata
 * and chapter edit counters, autosave failure tracking, debounce tokens, preview, proposal and
 * serial state.
 */
using System;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

[Route("/write")]
[Route("/write/{Id:int}")]
[Route("/write/{Id:int}/{Section}")]
public partial class Write : ComponentBase, IAsyncDisposable
{
    private StoryDetailDto? _draft;

    private bool _creating;

    private IOfflineAuthoring? _authoring;

    private IOfflineDraftStore? _offlineDrafts;

    private ICultureService? _culture;

    private bool _loadedPublishedFromServer;

    private bool _loadedFromServer;

    private bool _serverStateKnown;

    private bool _draftLoadFailed;

    private int _draftLoadAttempts;

    private int? _lastLoadAttemptId;

    private bool _redirectedToExistingDraft;

    private bool _publishBusy;
    
    private long _editSeq;

    private long _metadataEditSeq;

    private long _metadataSavedSeq;

    private long _chapterEditSeq;

    private long _chapterSavedSeq;

    private int _serverWritesInFlight;

    private bool _chapterSaveRequeued;

    private OpenDraftRegistry? _openDrafts;

    private IDisposable? _openDraftClaim;

    private int _categoryId;

    /// <summary>
    /// Nullable, so it has a third, unset state besides true and false.
    /// </summary>
    private bool? _isAi;

    private bool _showRestoreBanner;

    private string? _localSnapshotJson;

    private bool _localSaveFailureReported;

    private bool _offlineSaveFailureReported;
    
    private int? _selectedChapterId;
    
    private IThemeService? _theme;

    private bool _previewIsDark;

    private string _previewFixupsSource = "";

    private int _previewFixupsCount;

    private IDisposable? _readDraftRegistration;

    private IDisposable? _proposeDraftRegistration;

    private string? _proposedText;

    private string? _proposedPlacement;

    private bool _showProposal;

    private WysiwygEditor? _editor;

    /// <summary>
    /// Each new instance starts at Idle.
    /// </summary>
    private SaveState _saveState = SaveState.Idle;

    /// <summary>
    /// There is a separate token source for metadata and for chapters, so either debounce can be
    /// cancelled without touching the other.
    /// </summary>
    private CancellationTokenSource? _metaDebounce;

    private CancellationTokenSource? _chapterDebounce;

    
    /// <summary>
    /// This is a compile-time constant, so every instance shares the value 5.
    /// </summary>
    private const int AutosaveFailureLimit = 5;

    private int _consecutiveSaveFailures;

    private bool _autosavePaused;

    private bool _disposed;

    private bool _tabSwitching;

    private bool _showTabSwitchError;
    
    private SerialConfirmKind _serialConfirm = SerialConfirmKind.None;

    private int? _serialConfirmChapterId;

    private bool _serialBusy;
    
    private InstalmentNarrationOverviewDto? _instalmentNarration;

    private int? _lastReleasedChapterId;

    private DateTime? _serialNextDate;

    private bool _reorderBusy;

    private bool _reorderFailed;
}
