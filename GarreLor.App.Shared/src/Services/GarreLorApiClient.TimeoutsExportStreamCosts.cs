using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarreLor.Shared;
using GarreLor.Shared.DTOs.Finance;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Typed HTTP client used by every Blazor page to talk to the GarreLor API.
/// Methods return null / false on transport or HTTP failures so the UI can
/// show a friendly empty state instead of crashing the page.
/// </summary>
public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Long-running mutation timeout for user-initiated operations that may
    /// genuinely exceed the 30s default. Do NOT use for idempotent reads -
    /// those should stay on the default so a stuck GET cannot hold a worker
    /// for 90s.
    /// </summary>
    public static readonly TimeSpan MutationClientTimeout = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Client I/O bound for one proofread request.
    /// </summary>
    public static readonly TimeSpan TextCheckClientTimeout = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Baseline client I/O wait budget granted for a SINGLE proofread request.
    /// Callers that send chapter-length text must pass the larger budget from
    /// <see cref="TextCheckClientBudgetFor"/>.
    /// </summary>
    public static readonly TimeSpan TextCheckClientBudget = TimeSpan.FromSeconds(12);

    /// <summary>
    /// Maximum client wait for one proofread request across a full
    /// 200,000-character chapter.
    /// </summary>
    public static readonly TimeSpan MaxTextCheckClientBudget =
        TextCheckClientBudgetFor(MaxAcceptedTextLength);

    /// <summary>
    /// Private response and payload shapes used to deserialize small JSON bodies elsewhere in this
    /// partial class.
    /// </summary>
    private sealed record PromoCampaignCreatedResponse(int Id);

    private sealed record CreatedDraftResponse(int Id);

    private record UrlResponse(string Url);

    private record SavedChapterPayload(int StoryId, int ChapterId);

    private sealed record MergeReadingProgressResponse(int Merged);

    private record CreatedDraftPayload(int Id);

    private record AddedChapterPayload(int ChapterId);

    /// <summary>
    /// Streams the user's personal-data export to the caller WITHOUT
    /// materializing the response body in client memory: the content stream
    /// is handed out behind a <see cref="Stream"/> wrapper that counts the
    /// bytes that actually cross the wire.
    ///
    /// The caller owns the stream; disposing the returned wrapper also disposes
    /// the underlying <see cref="HttpResponseMessage"/>, so a cancelled or
    /// unfinished copy can neither leak a socket nor pin the body.
    /// </summary>
    public sealed class PersonalDataExportStream : Stream
    {
        private readonly Stream _inner;
        private readonly HttpResponseMessage _response;
        private readonly long? _contentLength;
        private readonly long _startedTimestamp;
        private readonly ILogger _logger;
        private int _disposed;

        public PersonalDataExportStream(
            Stream inner,
            HttpResponseMessage response,
            long? contentLength,
            long startedTimestamp,
            ILogger logger)
        {
            _inner = inner;
            _response = response;
            _contentLength = contentLength;
            _startedTimestamp = startedTimestamp;
            _logger = logger;
        }

        /// <summary>
        /// The server-advertised archive size, or null when the response
        /// carried no <c>Content-Length</c>.
        /// </summary>
        public long? ContentLength => _contentLength;

        /// <summary>
        /// Bytes that actually crossed the wire, as read by the caller. Unlike a
        /// seekable position this has no rewind, but it is the number the
        /// progress UI and the completeness check (<see cref="ReachedEnd"/>)
        /// are built on.
        /// </summary>
        public long BytesRead { get; private set; }

        /// <summary>
        /// True once the underlying stream has returned its terminating zero-byte
        /// read. A caller that copies to a file checks this before considering
        /// the download complete, so a connection that died mid-body can never
        /// be saved as a finished archive.
        /// </summary>
        public bool ReachedEnd { get; private set; }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        /// <summary>
        /// Length throws because CanSeek is false; use ContentLength, which may be null, for the
        /// advertised size.
        /// </summary>
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            // Position reports bytes consumed so far; it is read-only because the stream cannot
            // seek.
            get => BytesRead;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
            => Track(_inner.Read(buffer, offset, count), count);

        public override int Read(Span<byte> buffer)
            => Track(_inner.Read(buffer), buffer.Length);

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Forwards to the Memory overload of the inner stream so the bytes are counted once,
            // by Track, rather than through a base-class path that would call back into another
            // override.
            var read = await _inner.ReadAsync(buffer.AsMemory(offset, count), cancellationToken);
            // The requested count is passed so that a zero-length request returning 0 is not
            // mistaken for end of body.
            return Track(read, count);
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var read = await _inner.ReadAsync(buffer, cancellationToken);
            return Track(read, buffer.Length);
        }

        /// <summary>
        /// Every read override funnels through here, so BytesRead and ReachedEnd stay consistent
        /// whichever Read overload the caller's copy loop uses.
        /// </summary>
        private int Track(int read, int requested)
        {
            // read is never negative for a Stream, so BytesRead only grows; e.g. reads of 81920,
            // 81920 and 4096 bytes give BytesRead = 167936.
            BytesRead += read;
            // A zero-byte read against a non-empty request is the terminating
            // read of a fully-drained body, not a stall: CopyToAsync keeps
            // reading until it sees it.
            if (read == 0 && requested > 0)
            {
                ReachedEnd = true;
            }
            return read;
        }

        /// <summary>
        /// Intentionally empty: the stream is read-only, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        /// <summary>
        /// Runs its body at most once: Interlocked.Exchange flips _disposed from 0 to 1, so a
        /// second Dispose, including one racing on another thread, skips the log line and the inner
        /// disposals and only reaches base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Interlocked.Exchange(ref _disposed, 1) == 0)
            {
                // _startedTimestamp must be a Stopwatch.GetTimestamp value captured when the
                // request began, so the logged duration spans the whole download, not just the
                // reads.
                var elapsedMs = (long)Stopwatch.GetElapsedTime(_startedTimestamp).TotalMilliseconds;
                // The log records complete={ReachedEnd}, so a stream disposed before the
                // terminating zero-byte read shows up as incomplete even when BytesRead equals the
                // advertised length.
                if (BytesRead >= PersonalDataExportLargeBytes)
                {
                    _logger.LogWarning(
                        "DSAR personal-data export streamed bytes={Bytes} contentLength={ContentLength} complete={Complete} durationMs={DurationMs} (large export, threshold {Threshold} bytes).",
                        BytesRead, _contentLength, ReachedEnd, elapsedMs, PersonalDataExportLargeBytes);
                }
                else
                {
                    _logger.LogInformation(
                        "DSAR personal-data export streamed bytes={Bytes} contentLength={ContentLength} complete={Complete} durationMs={DurationMs}.",
                        BytesRead, _contentLength, ReachedEnd, elapsedMs);
                }
                // The content stream is disposed before the response that owns it, and both are
                // disposed here rather than by the creator, because the caller holds this wrapper
                // after the creating method returns.
                _inner.Dispose();
                _response.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Request body shape sent as JSON; the property name becomes the JSON field name.
    /// </summary>
    private sealed record SetTaxFormStatusBody(bool Completed);

    /// <summary>
    /// Deletes one admin-owned cost subscription. Returns false on failure.
    /// </summary>
    public async Task<bool> DeleteCostSubscriptionAsync(int id, CancellationToken ct = default)
    {
        try
        {
            // Only a success status counts; a 404 for an already-deleted id returns false just
            // like a transport error.
            var res = await httpClient.DeleteAsync($"api/admin/finance/subscriptions/{id}", ct);
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cost subscription delete failed for {Id}.", id);
            return false;
        }
    }

    /// <summary>
    /// Returns every admin-owned supplier invoice.
    /// </summary>
    public async Task<IReadOnlyList<SupplierInvoiceDto>?> GetSupplierInvoicesAsync(CancellationToken ct = default)
    {
        try
        {
            // A non-success status returns null, so callers cannot tell an HTTP error from a
            // thrown exception; a successful but empty list comes back as an empty list, not null.
            var res = await httpClient.GetAsync("api/admin/finance/invoices", ct);
            if (!res.IsSuccessStatusCode)
            {
                logger.LogWarning("GetSupplierInvoicesAsync got {Status}.", (int)res.StatusCode);
                return null;
            }
            // ReadFromJsonAsync yields null for a JSON null body, so a null result here does not
            // always mean failure.
            return await res.Content.ReadFromJsonAsync<List<SupplierInvoiceDto>>(ct);
        }
        catch (Exception ex)
        {
            // The catch also catches OperationCanceledException, so cancelling ct returns null
            // instead of throwing.
            logger.LogWarning(ex, "GetSupplierInvoicesAsync failed.");
            return null;
        }
    }

    /// <summary>
    /// Creates or saves one admin-owned supplier invoice. Returns the saved DTO or null.
    /// </summary>
    public async Task<SupplierInvoiceDto?> SaveSupplierInvoiceAsync(SaveSupplierInvoiceRequest request, CancellationToken ct = default)
    {
        try
        {
            var res = await httpClient.PostAsJsonAsync("api/admin/finance/invoices", request, ct);
            if (!res.IsSuccessStatusCode)
            {
                logger.LogWarning("SaveSupplierInvoiceAsync got {Status}.", (int)res.StatusCode);
                return null;
            }
            // The saved DTO is returned as the server sent it, so callers should use it instead of
            // their own request for any server-assigned fields.
            return await res.Content.ReadFromJsonAsync<SupplierInvoiceDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SaveSupplierInvoiceAsync failed.");
            return null;
        }
    }

    /// <summary>
    /// Deletes one admin-owned supplier invoice. Returns false on failure.
    /// </summary>
    public async Task<bool> DeleteSupplierInvoiceAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var res = await httpClient.DeleteAsync($"api/admin/finance/invoices/{id}", ct);
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Invoice delete failed for {Id}.", id);
            return false;
        }
    }

    /// <summary>
    /// Returns manual cost entries whose effective service month falls inside
    /// the supplied inclusive month range.
    /// </summary>
    public async Task<IReadOnlyList<CostEntryDto>?> GetManualCostsAsync(
        DateOnly fromMonth, DateOnly toMonth, CancellationToken ct = default)
    {
        try
        {
            // Both bounds go out as full yyyy-MM-dd dates, so the day part of fromMonth and
            // toMonth reaches the server unchanged.
            var url = $"api/admin/finance/costs?fromMonth={fromMonth:yyyy-MM-dd}&toMonth={toMonth:yyyy-MM-dd}";
            var res = await httpClient.GetAsync(url, ct);
            if (!res.IsSuccessStatusCode)
            {
                // The range is logged with the status so a failed month window can be told apart
                // from others in the log.
                logger.LogWarning(
                    "GetManualCostsAsync got {Status} for {From}..{To}.",
                    (int)res.StatusCode, fromMonth, toMonth);
                return null;
            }
            return await res.Content.ReadFromJsonAsync<List<CostEntryDto>>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetManualCostsAsync failed for {From}..{To}.", fromMonth, toMonth);
            return null;
        }
    }

    /// <summary>
    /// Upserts one manual cost entry. Returns the saved entry or null on
    /// failure.
    /// </summary>
    public async Task<CostEntryDto?> SaveManualCostAsync(SaveManualCostEntryRequest request, CancellationToken ct = default)
    {
        try
        {
            // The JSON body goes through PanelChangeGuard.WithMarker rather than PostAsJsonAsync,
            // unlike SaveSupplierInvoiceAsync, so this request carries the panel-change marker.
            var res = await httpClient.PostAsync(
                "api/admin/finance/costs", PanelChangeGuard.WithMarker(JsonContent.Create(request)), ct);
            if (!res.IsSuccessStatusCode)
            {
                logger.LogWarning("SaveManualCostAsync got {Status}.", (int)res.StatusCode);
                return null;
            }
            return await res.Content.ReadFromJsonAsync<CostEntryDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SaveManualCostAsync failed.");
            return null;
        }
    }

    /// <summary>
    /// Deletes one manual cost entry. Returns false on failure.
    /// </summary>
    public async Task<bool> DeleteCostEntryAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var res = await httpClient.DeleteAsync($"api/admin/finance/costs/{id}", ct);
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cost delete failed for {Id}.", id);
            return false;
        }
    }

    /// <summary>
    /// Creates a draft invoice with prediction proposals and returns its DTO.
    /// </summary>
    public async Task<SupplierInvoiceDto?> CreateInvoiceProposalAsync(CreateInvoiceProposalRequest request, CancellationToken ct = default)
    {
        // Same failure contract as the other mutations: every non-success status or exception
        // becomes null after a warning.
        try
        {
            var res = await httpClient.PostAsync(
                "api/admin/finance/invoices/proposals", PanelChangeGuard.WithMarker(JsonContent.Create(request)), ct);
            if (!res.IsSuccessStatusCode)
            {
                logger.LogWarning("CreateInvoiceProposalAsync got {Status}.", (int)res.StatusCode);
                return null;
            }
            return await res.Content.ReadFromJsonAsync<SupplierInvoiceDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "CreateInvoiceProposalAsync failed.");
            return null;
        }
    }

    /// <summary>
    /// Discards an internal draft invoice and its proposal rows.
    /// </summary>
    public async Task<bool> DiscardInvoiceDraftAsync(int id, CancellationToken ct = default)
    {
        try
        {
            // The marker rides on the query string here because a DELETE sends no body for
            // WithMarker to wrap; the path is built by concatenation with the id.
            var res = await httpClient.DeleteAsync(
                PanelChangeGuard.AppendToPath("api/admin/finance/invoices/" + id, PanelChangeGuard.MarkerQuery), ct);
            return res.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "DiscardInvoiceDraftAsync failed for {Id}.", id);
            return false;
        }
    }
}
