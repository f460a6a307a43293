namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;MyLibraryResource&gt;.</summary>
public class MyLibraryResource { }
