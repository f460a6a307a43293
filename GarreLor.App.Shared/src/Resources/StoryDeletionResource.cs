namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;StoryDeletionResource&gt;.</summary>
public sealed class StoryDeletionResource { }
