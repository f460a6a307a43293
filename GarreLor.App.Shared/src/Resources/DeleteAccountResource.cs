namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;DeleteAccountResource&gt;.</summary>
public class DeleteAccountResource { }
