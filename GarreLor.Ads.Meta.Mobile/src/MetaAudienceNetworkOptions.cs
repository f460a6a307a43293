using System;
using System.Collections.Generic;

namespace GarreLor.Ads.Meta.Mobile;

public class MetaAudienceNetworkOptions
{
    public const string SectionName = "Ads:Meta:Mobile";

    /// <summary>
    /// Left empty when the section lacks it; the bridge decides what an empty id means at init.
    /// </summary>
    public string AppId { get; set; } = string.Empty;

    // Keys are AdPlacement enum names; values are the network's placement ids.
    //
    // The comparer is OrdinalIgnoreCase so that a case mismatch in a key does not
    // silently no-fill a lookup.
    public Dictionary<string, string> PlacementIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Defaults to test ads, so production config must set this false explicitly.
    /// </summary>
    public bool TestMode { get; set; } = true;
}
