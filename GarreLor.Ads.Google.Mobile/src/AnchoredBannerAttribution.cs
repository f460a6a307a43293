using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Google.Mobile;

/// <summary>
/// The arm → render handshake for the single anchored banner. A request is armed before it is made; the render then
/// consumes the arm and mints the placement's single <see cref="AdImpressionSlot"/>.
/// </summary>
public sealed class AnchoredBannerAttribution
{
    private readonly Lock _gate = new();
    /// <summary>
    /// Default placement and story id 0 are read only while _armedUnitId is non-null, so they are
    /// meaningful only after Arm.
    /// </summary>
    private AdPlacement _armedPlacement;
    private int _armedStoryId;
    private string? _armedUnitId;
    private AdImpressionSlot? _current;

    /// <summary>The slot of the impression rendered most recently.</summary>
    public AdImpressionSlot? Current
    {
        get { lock (_gate) { return _current; } }
    }

    public void Arm(AdPlacement placement, int storyId, string unitId)
    {
        // The arm checks unitId so that a non-null _armedUnitId always means a usable arm.
        ArgumentException.ThrowIfNullOrWhiteSpace(unitId);
        lock (_gate)
        {
            _armedPlacement = placement;
            _armedStoryId = storyId;
            _armedUnitId = unitId;
        }
    }

    /// <summary>
    /// Returns null when nothing has been armed since construction or the last Reset. The arm is
    /// kept, not cleared, so each further render on the same arm mints a fresh slot and replaces
    /// Current.
    /// </summary>
    public AdImpressionSlot? BeginRender()
    {
        lock (_gate)
        {
            if (_armedUnitId is null)
            {
                return null;
            }

            _current = new AdImpressionSlot(_armedPlacement, _armedStoryId, _armedUnitId);
            return _current;
        }
    }

    public void Reset()
    {
        lock (_gate)
        {
            // A null unit id is what disarms; the placement field is left as is because
            // BeginRender never reads it while disarmed.
            _armedUnitId = null;
            _armedStoryId = 0;
            _current = null;
        }
    }
}
