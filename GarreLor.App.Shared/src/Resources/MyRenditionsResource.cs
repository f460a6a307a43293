namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;MyRenditionsResource&gt;.</summary>
public class MyRenditionsResource { }
