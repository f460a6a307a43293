/*
 * Code-behind for the Blazor page that shows one voice offer to a speaker and lets them post
 * messages, quote, decline, start work and deliver per-chapter audio. The offer loads once after
 * the first render, and only when the professional-speakers flag is on. Each action sets _busy,
 * re-renders, calls the API client and, on success, reloads the offer through ReloadAsync so the
 * view shows server state. Failures are logged as warnings, and delivery also raises
 * _deliverError. OnFileSelected fills _selectedFiles with one file per chapter, and
 * DeliverWorkAsync buffers those files, measures each MP3's duration and uploads them all in one
 * call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Speaker;

/// <summary>Speaker offer detail &amp; delivery flow — <c>/speaker/offers/{Id:int}</c>.</summary>
public partial class OfferDetail
{
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = default!;
    [Inject] private ILogger<OfferDetail> Logger { get; set; } = default!;

    [Parameter] public int Id { get; set; }

    /// <summary>
    /// Falls back to an empty list while no offer is loaded, so DeliverWorkAsync's count check
    /// treats a missing offer as having nothing to deliver.
    /// </summary>
    private IReadOnlyList<VoiceOfferChapterDto> Chapters => _offer?.Chapters ?? Array.Empty<VoiceOfferChapterDto>();

    private bool _loaded;
    private VoiceOfferDetailDto? _offer;
    private string? _messageBody;
    private decimal? _quoteEuros;
    private bool _busy;
    private string? _deliverNotes;
    /// <summary>
    /// Set when a delivery is attempted without a file for every chapter; cleared by any new file
    /// selection and at the start of the next attempt.
    /// </summary>
    private bool _deliverNeedsAllFiles;
    private bool _deliverError;
    /// <summary>
    /// Starts true so the loading state holds until the first render decides whether to load; when
    /// the flag is off it is cleared without any request.
    /// </summary>
    private bool _loading = true;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs only on the first render, and _loaded stops it from running a second time.
        if (!firstRender || _loaded)
        {
            return;
        }

        if (!Flags.ProfessionalSpeakersEnabled)
        {
            _loading = false;
            return;
        }

        _loaded = true;
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        try
        {
            // Any exception clears _offer instead of keeping the previously loaded offer.
            _offer = await ApiClient.GetVoiceOfferAsync(Id);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load voice offer {Id}", Id);
            _offer = null;
        }
        finally
        {
            _loading = false;
            // Runs in finally, so _loading is cleared and the page re-renders on both success and
            // failure.
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task PostMessageAsync()
    {
        if (string.IsNullOrWhiteSpace(_messageBody))
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var ok = await ApiClient.PostOfferMessageAsync(Id, new PostOfferMessageDto(_messageBody.Trim()));
            // Only a successful post clears the input and reloads; when the API returns false or
            // throws, the typed text stays for another try.
            if (ok)
            {
                _messageBody = null;
                await ReloadAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to post message on voice offer {Id}", Id);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task QuoteAsync()
    {
        // Null, zero and negative amounts are rejected before any request is made.
        if (_quoteEuros is null or <= 0m)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            // Euros become whole cents with midpoints rounded away from zero: 19.99 gives 1999,
            // and 12.345 gives 1234.5, which becomes 1235.
            var cents = (long)Math.Round(_quoteEuros.Value * 100m, MidpointRounding.AwayFromZero);
            var ok = await ApiClient.QuoteOfferAsync(Id, new SpeakerQuoteDto(cents, "EUR"));
            if (ok)
            {
                _quoteEuros = null;
                await ReloadAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to quote voice offer {Id}", Id);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task DeclineAsync()
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var ok = await ApiClient.DeclineOfferAsync(Id);
            if (ok)
            {
                await ReloadAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to decline voice offer {Id}", Id);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task StartWorkAsync()
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var ok = await ApiClient.StartWorkAsync(Id);
            if (ok)
            {
                await ReloadAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to start work on voice offer {Id}", Id);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// A new selection for a chapter replaces the earlier one, and a cleared selection removes the
    /// entry, so the dictionary holds at most one file per chapter.
    /// </summary>
    private void OnFileSelected(int chapterId, InputFileChangeEventArgs e)
    {
        var file = e.File;
        if (file is null)
        {
            _selectedFiles.Remove(chapterId);
        }
        else
        {
            _selectedFiles[chapterId] = file;
        }

        _deliverNeedsAllFiles = false;
    }

    private async Task DeliverWorkAsync()
    {
        _ = AuthState.IsLoggedIn;
        _deliverError = false;
        _deliverNeedsAllFiles = false;

        var chapters = Chapters;
        // Delivery is all-or-nothing: every chapter needs a selected file, and an offer with no
        // chapters also counts as incomplete. It returns before _busy is set, so no request is
        // made.
        if (chapters.Count == 0 || chapters.Any(c => !_selectedFiles.ContainsKey(c.ChapterId)))
        {
            _deliverNeedsAllFiles = true;
            return;
        }

        _busy = true;
        await InvokeAsync(StateHasChanged);
        var uploads = new List<VoiceDeliveryUpload>(chapters.Count);
        // Both the browser streams and their buffers are collected here so the finally block
        // disposes them after the upload call finishes, whether it succeeded or threw.
        var openStreams = new List<Stream>(chapters.Count);
        try
        {
            foreach (var chapter in chapters)
            {
                var browserFile = _selectedFiles[chapter.ChapterId];
                // Each file is capped at 50 * 1024 * 1024 = 52,428,800 bytes; a larger file
                // throws, which the catch below turns into _deliverError.
                var stream = browserFile.OpenReadStream(maxAllowedSize: 50 * 1024 * 1024);
                openStreams.Add(stream);
                // The browser stream cannot seek, so the file is buffered once: its MP3 length is
                // read from the buffer and the same buffer, rewound, is what gets uploaded.
                var buffered = new MemoryStream();
                openStreams.Add(buffered);
                await stream.CopyToAsync(buffered);
                uploads.Add(new VoiceDeliveryUpload(chapter.ChapterId, buffered, browserFile.Name, Mp3DurationSeconds(buffered)));
            }

            // Blank or whitespace-only notes are sent as null.
            var notes = string.IsNullOrWhiteSpace(_deliverNotes) ? null : _deliverNotes.Trim();
            var result = await ApiClient.DeliverWorkAsync(Id, uploads, notes);
            // A null result counts as failure; the selected files and notes are kept so the
            // speaker can retry.
            if (result is not null)
            {
                _selectedFiles.Clear();
                _deliverNotes = null;
                await ReloadAsync();
            }
            else
            {
                _deliverError = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to submit delivery for voice offer {Id}", Id);
            _deliverError = true;
        }
        finally
        {
            foreach (var s in openStreams)
            {
                try
                {
                    // Each dispose is wrapped on its own, so one failure neither skips the
                    // remaining streams nor stops _busy from being reset.
                    s.Dispose();
                }
                catch
                {
                    // best-effort
                }
            }

            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The MP3's playing time in seconds, from its MPEG frames; the stream is left rewound to its
    /// start. A file that holds no MPEG audio throws, which the delivery reports as an error.
    /// </summary>
    private static double Mp3DurationSeconds(Stream mp3)
    {
        mp3.Position = 0;
        using (var mpeg = new NLayer.MpegFile(mp3))
        {
            var seconds = mpeg.Duration.TotalSeconds;
            mp3.Position = 0;
            return seconds;
        }
    }

    private VoiceOfferMessageDto? LatestAuthorMessage()
    {
        // The query runs on a local copy of _offer, so it sees one instance even if a reload
        // replaces the field.
        var offer = _offer;
        if (offer is null)
        {
            return null;
        }

        // Revision copy: newest message from the other participant (author).
        return offer.Messages
            .Where(m => m.SenderRole == VoiceOfferMessageRole.Author)
            .OrderByDescending(m => m.CreatedAtUtc)
            .FirstOrDefault();
    }

    private string FormatQuote(long cents, string currency)
    {
        // EUR amounts always use de-DE formatting whatever the UI culture, for example 123456
        // cents shows as 1.234,56 €. Other currencies use the current culture's layout with the
        // offer's currency code as the symbol.
        var culture = string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase)
            ? new System.Globalization.CultureInfo("de-DE")
            : System.Globalization.CultureInfo.CurrentCulture;
        // Cloning gives a writable NumberFormatInfo; the current culture's own instance may be
        // read-only, and setting CurrencySymbol on it would throw.
        var format = (System.Globalization.NumberFormatInfo)culture.NumberFormat.Clone();
        if (!string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase)) format.CurrencySymbol = currency;
        // Dividing by 100m is exact in decimal, and "C2" fixes two decimals; for example, 1999
        // cents in USD under en-US shows as USD19.99.
        return (cents / 100m).ToString("C2", format);
    }

    /// <summary>
    /// Author and Speaker get their own labels; any other value falls to the system label.
    /// </summary>
    private string RoleLabel(VoiceOfferMessageRole role) => role switch
    {
        VoiceOfferMessageRole.Author => L["Role_AuthorOther"].Value,
        VoiceOfferMessageRole.Speaker => L["Role_SpeakerYou"].Value,
        _ => L["Role_System"].Value,
    };

    /// <summary>
    /// Keyed by chapter id; cleared only after a successful delivery.
    /// </summary>
    private readonly Dictionary<int, IBrowserFile> _selectedFiles = new();
}
