namespace GarreLor.App.Shared.Components;

/// <summary>Visual state of a collapsible chip.</summary>
public enum CollapsibleChipTone
{
    /// <summary>Neutral grey, no decoration.</summary>
    Neutral = 0,

    /// <summary>Active state. Primary (blue) tint.</summary>
    Active = 1,

    /// <summary>Caution state. Amber tint.</summary>
    Warning = 2,
}
