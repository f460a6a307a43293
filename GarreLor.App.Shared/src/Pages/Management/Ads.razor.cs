/*
 * Declares the routed Blazor component for /management/ads and its page state, a set of
 * load-failure flags, busy flags and status messages, most grouped by page section.
 */
using GarreLor.Domain;
using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Pages.Management;

[Route("/management/ads")]
public partial class Ads : ComponentBase
{
    /// <summary>
    /// The three page-wide flags and status come first; the status strings are nullable, so any of
    /// them can hold no message.
    /// </summary>
    private bool _loadFailed;
    private bool _busy;
    private bool _initialLoadDone;
    private string? _status;

    private bool _sellersLoadFailed;
    private bool _zonesLoadFailed;
    private bool _slotsLoadFailed;

    private bool _autoAdsBusy;
    private string? _autoAdsStatus;

    private bool _readerInterstitialBusy;
    private string? _readerInterstitialStatus;

    private bool _chapterOneProseBusy;
    private string? _chapterOneProseStatus;

    private bool _unitsLoadFailed;

    private bool _appIdsBusy;
    private string? _appIdsStatus;

    private bool _adverticaLoadFailed;

    private bool _adverticaBusy;

    private bool _houseLoadFailed;

    private bool _houseBusy;
}
