using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

// Refuses every URL: the request is only logged, so callers see a silent no-op.
public sealed class BlockedExternalLinkOpener : IExternalLinkOpener
{
    private readonly ILogger<BlockedExternalLinkOpener> _logger;
    public BlockedExternalLinkOpener(ILogger<BlockedExternalLinkOpener> logger) => _logger = logger;

    public Task OpenAsync(string url)
    {
        // The URL is logged and never opened, and the task completes normally, so callers cannot
        // tell it was refused.
        _logger.LogInformation(
            "BlockedExternalLinkOpener: refusing to open {Url} — the {Channel} channel does not allow external link-out.",
            url, BuildChannel.Name);
        return Task.CompletedTask;
    }
}
