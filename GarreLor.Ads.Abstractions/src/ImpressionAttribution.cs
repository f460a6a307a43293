using GarreLor.Ads;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Says what an impression is worth for story-owner revenue sharing — see <see cref="ImpressionPayload"/>.
/// Every value except <see cref="Story"/> is a deposit that is accepted, logged and earns no author anything: <see cref="PlatformInventory"/> because the placement is not in a story's context, and <see cref="MissingStoryAttribution"/> because the emitter is failing safe.
/// </summary>
public enum ImpressionAttribution
{
    /// <summary>Earns the author of the payload's <see cref="ImpressionPayload.StoryId"/> a share.</summary>
    Story,

    /// <summary>
    /// Deposited against the platform: the ad was not shown in a story's context — home, category, search, help, the story grids, authors, and so on.
    /// These impressions exist and the account does earn from them; the author's share is what they exclude, because those pages belong to the platform, not to one author's story.
    /// </summary>
    PlatformInventory,

    /// <summary>
    /// The emitter expected a story id and did not have one — deposited unattributed on purpose.
    /// Re-labelling it <see cref="PlatformInventory"/> would say "this placement never carries a story", which is wrong here: the placement does carry one and the emitter lost it, so a gap in the story payoff must stay distinguishable from platform inventory in the reporting.
    /// </summary>
    MissingStoryAttribution,
}
