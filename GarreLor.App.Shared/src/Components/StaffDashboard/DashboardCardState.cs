namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>Render state for a single dashboard tile.</summary>
public enum DashboardCardState
{
    /// <summary>Background fetch in flight; show shimmer placeholder.</summary>
    Loading,

    /// <summary>Data has arrived; show the tile content.</summary>
    Loaded,

    /// <summary>Fetch failed; show "Unavailable" placeholder.</summary>
    Failed,

    /// <summary>Fetch returned null; the content branch renders with a blank body.</summary>
    Empty,
}
