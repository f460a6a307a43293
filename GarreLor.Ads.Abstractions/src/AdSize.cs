namespace GarreLor.Ads.Abstractions;

/// <summary>
/// A creative size in CSS pixels. The slot's reserved space is derived from this, so the
/// pick must match the creative the network actually serves at that size.
/// </summary>
public readonly record struct AdSize(int Width, int Height)
{
    /// <summary>
    /// Each size is built fresh on every read. Because this is a record struct, values compare by
    /// width and height, so two reads of MobileBanner are equal.
    /// </summary>
    public static AdSize MobileBanner => new(320, 50);
    public static AdSize LargeMobileBanner => new(320, 100);
    public static AdSize MediumRectangle => new(300, 250);
    public static AdSize LargeRectangle => new(336, 280);
    public static AdSize Leaderboard => new(728, 90);
    public static AdSize LargeLeaderboard => new(970, 90);
    public static AdSize WideSkyscraper => new(160, 600);
    public static AdSize HalfPage => new(300, 600);
    public static AdSize Billboard => new(970, 250);

    /// <summary>
    /// Sizes to the container rather than carrying a fixed pixel dimension.
    /// </summary>
    public static AdSize Fluid => new(Width: 0, Height: 0);

    /// <summary>
    /// A full-screen interstitial, encoded as -1 x -1.
    /// </summary>
    public static AdSize Interstitial => new(Width: -1, Height: -1);

    /// <summary>
    /// Only the exact pair -1 x -1 marks an interstitial, and only 0 x 0 marks fluid. A mixed pair
    /// such as 0 x 90 is neither.
    /// </summary>
    public bool IsInterstitial => Width == -1 && Height == -1;
    public bool IsFluid => Width == 0 && Height == 0;
}
