using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline
{
    /// <summary>
    /// Default implementation of `IOfflineAuthoring`. Composes the
    /// shared `IConnectivityState` signal with the persisted auth
    /// state and the flag-refreshable copy of
    /// `RuntimeFlagsSnapshotDto.OfflineAuthoringEnabled`.
    ///
    /// <para>
    /// `RefreshAsync` fetches the runtime flags and updates the
    /// in-memory flag. When the flags cannot be fetched, the last
    /// known value from `IAuthoringFlagStamp` is used instead.
    /// </para>
    /// </summary>
    public sealed class OfflineAuthoring : IOfflineAuthoring
    {
        private readonly IGarreLorApiClient _api;
        private readonly IConnectivityState _connectivity;
        private readonly IAuthState _auth;
        private readonly IAuthoringFlagStamp _stamp;
        /// <summary>
        /// Starts false, so authoring stays unsupported until RefreshAsync has run once.
        /// </summary>
        private bool _flagOn;

        public OfflineAuthoring(
            IGarreLorApiClient api,
            IConnectivityState connectivity,
            IAuthState authState,
            IAuthoringFlagStamp stamp)
        {
            _api = api;
            _connectivity = connectivity;
            _auth = authState;
            _stamp = stamp;
        }

        /// <summary>
        /// Connectivity is deliberately excluded; being offline does not disable authoring, it is
        /// exposed separately.
        /// </summary>
        public bool IsSupported => _flagOn && _auth.IsLoggedIn && _auth.IsWriter;

        public bool IsOnline => _connectivity.IsOnline;

        public async Task RefreshAsync(CancellationToken ct = default)
        {
            try
            {
                var snapshot = await _api.GetRuntimeFlagsAsync(ct).ConfigureAwait(false);
                if (snapshot is null)
                {
                    // A null snapshot is treated like a failed fetch: use the last stamped value,
                    // or off if none was ever stored.
                    _flagOn = _stamp.LastKnownEnabled ?? false;
                    return;
                }
                // Preview-only counts as off, and the computed result is persisted so later failed
                // refreshes fall back to it.
                var on = snapshot.OfflineAuthoringEnabled && !snapshot.IsPreviewOnly("offline-authoring-enabled");
                _flagOn = on;
                _stamp.Set(on);
            }
            catch
            {
                // Any fetch failure, including cancellation via ct, keeps the stamp untouched and
                // falls back to it.
                _flagOn = _stamp.LastKnownEnabled ?? false;
            }
        }
    }
}
