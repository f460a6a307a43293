using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Request/response correlation by caller-generated tokens: each caller binds
/// a request id that the response echoes back, so the response is matched to
/// the caller that asked rather than to whichever caller happens to be
/// waiting. An unkeyed response is adopted only by a sole unbound waiter.
/// </summary>
public sealed class IapRequestCorrelator<TResponse> where TResponse : class
{
    // One lock guards the bound map and the unbound arm list. Slot completion
    // runs outside the lock, and the TCS runs continuations asynchronously.
    private readonly object _gate = new();

    // Dispatched, still-waiting slots keyed by the request id they round-trip.
    private readonly Dictionary<string, Slot> _bound = new(StringComparer.Ordinal);

    // Armed but not yet bound slots, oldest first.
    private readonly List<Slot> _unbound = new();

    // Keyed responses that arrived before a slot was bound to their id; a
    // later Bind with that id claims them, an Abandon with that id drops them.
    private readonly ConcurrentDictionary<string, TResponse> _orphans =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Number of arms that have not yet resolved (bound-and-waiting plus armed
    /// but never dispatched).
    /// </summary>
    public int PendingCount
    {
        get
        {
            lock (_gate)
            {
                // Bound and unbound slots are counted together. Orphaned responses are not
                // counted.
                return _bound.Count + _unbound.Count;
            }
        }
    }

    /// <summary>
    /// Arms a request slot. The slot waits unmatched until <see cref="Bind"/>
    /// assigns it the id the dispatch carried, or until a response arrives
    /// while it is the only slot and none is bound.
    /// </summary>
    public Slot Arm()
    {
        Slot slot = new();
        lock (_gate)
        {
            // A newly armed slot is appended last, but adoption happens only when it is the single
            // unbound slot, so the order is never used to pick a slot.
            _unbound.Add(slot);
        }

        return slot;
    }

    /// <summary>
    /// Binds an armed slot to the request id its dispatch carried, so a
    /// response echoing that id resolves exactly this slot even with other
    /// slots bound. No-op for a completed (abandoned) slot or a blank id.
    /// </summary>
    public void Bind(Slot slot, string? requestId)
    {
        ArgumentNullException.ThrowIfNull(slot);
        if (string.IsNullOrWhiteSpace(requestId))
        {
            return;
        }

        lock (_gate)
        {
            // The slot leaves the unbound list even when it is then skipped, so an abandoned slot
            // is never adopted later.
            _unbound.Remove(slot);
            if (slot.Source.Task.IsCompleted)
            {
                return;
            }

            slot.RequestId = requestId;
            // Binding an id that is already bound replaces the earlier slot in the map. That
            // earlier slot then waits until it is abandoned.
            _bound[requestId] = slot;
        }

        // The orphan is claimed outside the lock. A response stored for this id before the bind
        // completes the slot now.
        if (_orphans.TryRemove(
            requestId,
            out TResponse? earlyResponse))
        {
            CompleteSlot(slot, earlyResponse);
        }
    }

    /// <summary>
    /// Delivers a response. Matches the bound slot whose id the response
    /// echoes; failing that, adopts the sole unbound arm when no slot is
    /// bound; failing that, keeps a keyed response for a later
    /// <see cref="Bind"/>. Returns <c>false</c> when the response resolved
    /// nothing.
    /// </summary>
    public bool TryComplete(string? requestId, TResponse response)
    {
        Slot? target = null;
        lock (_gate)
        {
            // Only a matching id resolves a bound slot. With one slot bound, an unkeyed response
            // finds no target.
            if (!string.IsNullOrWhiteSpace(requestId) && _bound.TryGetValue(requestId, out Slot? bound))
            {
                // The entry is removed before completion, so a duplicate response for the same id
                // becomes an orphan instead of completing the slot twice.
                _bound.Remove(requestId);
                target = bound;
            }
            else if (_bound.Count == 0 && _unbound.Count == 1)
            {
                // Sole waiter with nothing bound: adopt the response.
                target = _unbound[0];
                _unbound.RemoveAt(0);
            }
            else if (!string.IsNullOrWhiteSpace(requestId))
            {
                // A later response for the same id overwrites the earlier orphan. An unkeyed
                // response that matches nothing is dropped, and the method returns false.
                _orphans[requestId] = response;
            }
        }

        // Completion runs outside the lock, and the slot's continuations run asynchronously, so no
        // caller code runs under the gate.
        return target is not null && CompleteSlot(target, response);
    }

    /// <summary>
    /// Detaches a slot whose caller timed out: it stays in no index afterwards,
    /// any early response stored for its id is dropped, and the slot resolves
    /// with <c>null</c>.
    /// </summary>
    public void Abandon(Slot slot)
    {
        ArgumentNullException.ThrowIfNull(slot);
        string? requestId;
        lock (_gate)
        {
            _unbound.Remove(slot);
            requestId = slot.RequestId;
            if (requestId is not null)
            {
                _bound.Remove(requestId);
                // Dropping the orphan stops a late response for an abandoned id from lingering
                // until a rebind.
                _orphans.TryRemove(
                    requestId,
                    out _);
            }
        }

        // TrySetResult leaves an already answered slot unchanged, so Abandon after completion
        // keeps the real response.
        slot.Source.TrySetResult(default!);
    }

    private static bool CompleteSlot(Slot slot, TResponse response)
    {
        return slot.Source.TrySetResult(response);
    }

    /// <summary>
    /// One caller's window: the await target for <see cref="Response"/>, whose
    /// request id is assigned by <see cref="Bind"/> at dispatch time.
    /// </summary>
    public sealed class Slot
    {
        internal Slot()
        {
        }

        /// <summary>
        /// Asynchronous continuations keep an awaiter from running inline inside TryComplete or
        /// Bind.
        /// </summary>
        internal TaskCompletionSource<TResponse> Source { get; } = new(
            TaskCreationOptions.RunContinuationsAsynchronously);

        internal string? RequestId { get; set; }

        /// <summary>
        /// The awaitable result of this slot; resolves with <c>null</c> only
        /// through <see cref="Abandon"/>.
        /// </summary>
        public Task<TResponse> Response => Source.Task;
    }
}
