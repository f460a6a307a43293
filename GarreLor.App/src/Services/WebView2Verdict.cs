namespace GarreLor.App.Services;

/// <summary>The outcome of the Windows pre-run WebView2 check, see <see cref="WebView2Availability.Evaluate"/>.</summary>
public enum WebView2Verdict
{
    /// <summary>A probe location names an installed runtime.</summary>
    Present,
    /// <summary>Values were read and none names an installed runtime.</summary>
    Missing,
    /// <summary>Nothing was observed, or no location could be read.</summary>
    Unknown,
}
