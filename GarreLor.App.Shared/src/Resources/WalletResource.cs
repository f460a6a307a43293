namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;WalletResource&gt;.</summary>
public class WalletResource { }
