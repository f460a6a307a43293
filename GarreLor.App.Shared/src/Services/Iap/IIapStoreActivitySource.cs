namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Implemented by a native IAP bridge that can report its store's activity for purchase
/// diagnostics.
/// </summary>
public interface IIapStoreActivitySource
{
    IapStoreActivitySnapshot DescribeStoreActivity();
}
