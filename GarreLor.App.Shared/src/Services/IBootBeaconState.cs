namespace GarreLor.App.Shared.Services;

/// <summary>
/// Device-local once-per-release boot-beacon marker: the release stamp of the last emitted
/// beacon (see <see cref="BootBeaconDecision"/>), <c>null</c> when none was recorded.
/// </summary>
public interface IBootBeaconState
{
    string? LastBeaconedRelease { get; set; }
}
