using GarreLor.Domain;

namespace GarreLor.Shared.Reader;

/// <summary>
/// One reader-ornament choice: a stable persisted <paramref name="Id"/>, its <paramref name="Slot"/>,
/// the localized resource key, the asset path and an explicit <paramref name="SortOrder"/>.
/// </summary>
public sealed record ReaderOrnamentEntry(string Id, OrnamentSlot Slot, string NameKey, string AssetPath, int SortOrder);
