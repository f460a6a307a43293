using System.Collections.Concurrent;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// Tracks which <b>local drafts a writer is actively editing</b>, so a draft
/// that is open in an editor is not deleted from under it.
///
/// <para><b>Deliberately not a persisted flag on the draft row.</b> If the page
/// that set such a flag were torn down by a navigation, a disposal, a crash or a
/// force-quit, nothing would ever clear it, and the draft would then refuse to
/// be deleted forever. A registry entry clears itself when the disposable is
/// disposed, and is gone for good when the process dies, which is the correct
/// lifetime for "someone is looking at this right now".</para>
/// </summary>
public sealed class OpenDraftRegistry
{
    // "Open drafts" = how many editors currently hold each draft, rather than a
    // flag that the editor somehow has to be remembered to clear.
    private readonly ConcurrentDictionary<int, int> _claims = new();

    /// <summary>True when at least one editor currently holds this draft open.</summary>
    public bool IsOpen(int draftId)
        => _claims.TryGetValue(draftId, out int count) && count > 0;

    /// <summary>
    /// Marks a draft as being edited until the returned token is disposed.
    /// Disposing a token is idempotent, so a page that releases eagerly can
    /// still dispose again later without corrupting the count.
    /// </summary>
    public IDisposable Claim(int draftId)
    {
        // A new draft starts at one claim; each further editor adds one, so the draft stays open
        // until every claim is released.
        _claims.AddOrUpdate(draftId, 1, static (_, count) => count + 1);
        return new Release(this, draftId);
    }

    private void Unclaim(int draftId)
    {
        // A compare-exchange loop rather than a blind AddOrUpdate: two editors
        // releasing at once must not be able to drive the count negative and
        // then fail to remove the entry, which would leave the draft looking
        // open forever.
        while (_claims.TryGetValue(draftId, out int count))
        {
            if (count <= 1)
            {
                // Removes only if the count is still the one read, so a claim added concurrently
                // is not wiped out.
                if (_claims.TryRemove(KeyValuePair.Create(draftId, count)))
                {
                    return;
                }
            }
            else if (_claims.TryUpdate(draftId, count - 1, count))
            {
                return;
            }
        }
    }

    private sealed class Release : IDisposable
    {
        private OpenDraftRegistry _owner;
        private int _draftId;
        private int _released;

        public Release(OpenDraftRegistry owner, int draftId)
        {
            _owner = owner;
            _draftId = draftId;
        }

        public void Dispose()
        {
            // Only the first Dispose releases the claim; later calls on the same token do nothing.
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                _owner.Unclaim(_draftId);
            }
        }
    }
}
