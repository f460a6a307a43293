namespace GarreLor.Domain.Entities.Trophies;

/// <summary>
/// How a trophy gets awarded.
/// </summary>
public enum TrophyTriggerType
{
    /// <summary>Cumulative counter crosses a threshold.</summary>
    Count = 0,

    /// <summary>Duration meets or exceeds a threshold.</summary>
    Duration = 1,

    /// <summary>Boolean flag.</summary>
    Flag = 2,

    /// <summary>Manually awarded.</summary>
    Special = 3,
}
