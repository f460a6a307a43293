using System;
using System.Collections.Generic;

namespace GarreLor.Ads.MediaNet.Web;

public class MediaNetOptions
{
    /// <summary>
    /// Colon-separated path matching the nested "Ads" → "MediaNet" → "Web" configuration section.
    /// </summary>
    public const string SectionName = "Ads:MediaNet:Web";

    public bool TestMode { get; set; }

    /// <summary>Media.net customer ID (e.g. "abc123def456").</summary>
    public string CustomerId { get; set; } = string.Empty;

    /// <summary>Media.net version id.</summary>
    public string VersionId { get; set; } = "3121199";

    /// <summary>
    /// Tag ids keyed by placement name.
    /// </summary>
    public Dictionary<string, string> TagIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
