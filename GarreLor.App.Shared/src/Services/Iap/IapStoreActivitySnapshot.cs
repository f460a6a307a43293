using System;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Read-only diagnostic snapshot of the native IAP store's activity: the last
/// callback kind and time, and the number of pending purchase and other
/// requests.
/// </summary>
public sealed record IapStoreActivitySnapshot(
    string? LastCallbackKind,
    DateTimeOffset? LastCallbackAt,
    int PendingPurchaseRequests,
    int PendingRequests);
