/*
 * Keeps the state of the latest interstitial episode (unit id and when it was shown, clicked and
 * dismissed) and turns each event into a breadcrumb carrying that episode's data. RecordShown
 * starts a new episode and clears the click and dismissal marks, and the later Record methods add
 * to it. Every read and write of that state happens under one lock, so callers on different
 * threads see one consistent episode. DescribeRecentActivity returns the same episode data, but
 * only while the last show is within RecentWindow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GarreLor.Ads.Google.Mobile;

public sealed class InterstitialActivityLog
{
    /// <summary>
    /// With the 15-minute window, a show 16 minutes ago makes DescribeRecentActivity return an
    /// empty dictionary.
    /// </summary>
    public static readonly TimeSpan RecentWindow = TimeSpan.FromMinutes(15);
    public static InterstitialActivityLog Shared { get; } = new(TimeProvider.System);
    private readonly TimeProvider _time;
    private readonly object _gate = new();
    private string? _unitId;
    /// <summary>
    /// A null timestamp means that event has not happened in the current episode, or no episode has
    /// started yet.
    /// </summary>
    private DateTimeOffset? _shownAt, _clickedAt, _dismissedAt;

    public InterstitialActivityLog(TimeProvider time)
    {
        ArgumentNullException.ThrowIfNull(time);
        _time = time;
    }

    public InterstitialBreadcrumb RecordShown(string unitId)
    {
        lock (_gate)
        {
            _unitId = unitId;
            _shownAt = _time.GetUtcNow();
            // Clearing both marks keeps the clicked and dismissed flags of an earlier ad out of
            // the new episode.
            _clickedAt = null;
            _dismissedAt = null;
            return new InterstitialBreadcrumb(
                "AdMob interstitial shown",
                false,
                new Dictionary<string, string> { ["unit_id"] = unitId });
        }
    }

    public InterstitialBreadcrumb RecordClicked()
    {
        lock (_gate)
        {
            // If this is called before any RecordShown, the breadcrumb reports unit_id "unknown"
            // and has no seconds_since_shown entry.
            _clickedAt = _time.GetUtcNow();
            return new InterstitialBreadcrumb(
                "AdMob interstitial clicked — leaving the app for the advertiser",
                false,
                EpisodeData(_clickedAt.Value));
        }
    }

    public InterstitialBreadcrumb RecordDismissed()
    {
        lock (_gate)
        {
            _dismissedAt = _time.GetUtcNow();
            return new InterstitialBreadcrumb(
                "AdMob interstitial dismissed",
                false,
                EpisodeData(_dismissedAt.Value));
        }
    }

    public InterstitialBreadcrumb RecordFailedToShow(string code, string message)
    {
        lock (_gate)
        {
            // The error keys are added after the episode keys, so they sit beside them. The
            // message is cut to its first 200 characters.
            var data = EpisodeData(_time.GetUtcNow());
            data["error_code"] = code ?? "unknown";
            data["error_message"] = Truncate(message ?? "unknown", 200);
            return new InterstitialBreadcrumb("AdMob interstitial failed to show", true, data);
        }
    }

    public IReadOnlyDictionary<string, string> DescribeRecentActivity()
    {
        lock (_gate)
        {
            var now = _time.GetUtcNow();
            // The gap is measured from the show time, not from the last event: shown 14 minutes
            // ago counts as recent, 15 minutes and one second does not.
            if (_shownAt is null || now - _shownAt.Value > RecentWindow)
            {
                return new Dictionary<string, string>();
            }

            return EpisodeData(now);
        }
    }

    private Dictionary<string, string> EpisodeData(DateTimeOffset now)
    {
        var data = new Dictionary<string, string>
        {
            ["unit_id"] = _unitId ?? "unknown",
            ["clicked"] = _clickedAt is null ? "false" : "true",
            ["dismissed"] = _dismissedAt is null ? "false" : "true",
        };
        if (_shownAt is { } shown)
        {
            data["seconds_since_shown"] = Seconds(now - shown);
        }

        if (_clickedAt is { } clicked)
        {
            data["seconds_since_click"] = Seconds(now - clicked);
        }

        return data;
    }

    /// <summary>
    /// The cast drops the fraction and Max stops a backward clock from giving a negative value:
    /// 89.9 s gives "89", and -2.5 s gives 0.
    /// </summary>
    private static string Seconds(TimeSpan span) =>
        Math.Max(0, (long)span.TotalSeconds).ToString(CultureInfo.InvariantCulture);

    private static string Truncate(string value, int max) =>
        value.Length <= max ? value : value[..max];
}
