namespace GarreLor.App.Shared.Services;

/// <summary>
/// Stamps the build's distribution channel (e.g. "Windows") onto each outgoing API request as
/// <see cref="HeaderName"/>, replacing any value already set, so the server can apply the channel's
/// policy group (see <see cref="GarreLor.Shared.Http.DistributionChannelGroups"/>).
/// </summary>
public sealed class ChannelHeaderHandler(string channel) : FixedHeaderHandler(HeaderName, channel)
{
    public const string HeaderName = "X-GarreLor-Channel";
}
