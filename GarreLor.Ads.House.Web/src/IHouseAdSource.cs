namespace GarreLor.Ads.House.Web;

/// <summary>
/// The house provider's creative source — the host adapter implements this.
/// The provider itself never loads data.
/// </summary>
public interface IHouseAdSource
{
    /// <summary>Enabled, validated creatives ready to serve right now.</summary>
    IReadOnlyList<HouseCreative> Current { get; }

    /// <summary>The current request's resolved reader language. Null when
    /// there is none.</summary>
    string? CurrentLanguage { get; }
}
