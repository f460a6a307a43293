namespace GarreLor.CoverDesign.Model;

/// <summary>Extracts document-owned blob names by lifecycle role.</summary>
public static class CoverDesignBlobs
{
    /// <summary>Returns every blob name referenced by a decoded document.</summary>
    public static IReadOnlySet<string> ExtractReferenced(CoverDesignDocument document)
    {
        // Blob names are compared ordinally, so names differing only in case count as separate
        // blobs.
        ArgumentNullException.ThrowIfNull(document);
        var blobs = new HashSet<string>(StringComparer.Ordinal);
        // Color backgrounds keep no blob, so any stale BlobName left on them is ignored; gradient,
        // upload, generated and inherited backgrounds all count as referenced.
        if (document.Background.Kind != CoverBackgroundKind.Color
            && !string.IsNullOrWhiteSpace(document.Background.BlobName))
        {
            blobs.Add(document.Background.BlobName);
        }
        AddImageLayers(document, blobs);
        return blobs;
    }

    /// <summary>Returns blobs the document owns, including an inherited background that is not a platform cover.</summary>
    public static IReadOnlySet<string> ExtractOwned(CoverDesignDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        // Owned is a superset of created: everything the user uploaded or generated, plus a
        // non-platform inherited background.
        var blobs = new HashSet<string>(ExtractCreated(document), StringComparer.Ordinal);
        // A platform cover is shared between designs, so it is referenced but never owned by this
        // document.
        if (document.Background.Kind == CoverBackgroundKind.Inherited
            && !string.IsNullOrWhiteSpace(document.Background.BlobName)
            && !Domain.Categories.SharedCoverBlobs.IsPlatformCover(document.Background.BlobName))
        {
            blobs.Add(document.Background.BlobName);
        }
        return blobs;
    }

    /// <summary>Returns user-uploaded and generated blobs.</summary>
    public static IReadOnlySet<string> ExtractCreated(CoverDesignDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        var blobs = new HashSet<string>(StringComparer.Ordinal);
        if (BackgroundIsCreated(document.Background.Kind)
            && !string.IsNullOrWhiteSpace(document.Background.BlobName))
        {
            blobs.Add(document.Background.BlobName);
        }
        // A platform cover is shared between designs, so an image layer pointing at one is never
        // created by this document.
        foreach (var layer in document.Layers.OfType<CoverImageLayer>())
            if (!string.IsNullOrWhiteSpace(layer.BlobName)
                && !Domain.Categories.SharedCoverBlobs.IsPlatformCover(layer.BlobName))
                blobs.Add(layer.BlobName);
        return blobs;
    }

    /// <summary>
    /// Unknown enum values fall to false, so a background kind this build does not know is never
    /// treated as created.
    /// </summary>
    private static bool BackgroundIsCreated(CoverBackgroundKind kind) => kind switch
    {
        CoverBackgroundKind.Upload or CoverBackgroundKind.Generated => true,
        CoverBackgroundKind.Inherited or CoverBackgroundKind.Color or CoverBackgroundKind.Gradient => false,
        _ => false,
    };

    /// <summary>
    /// Every image layer counts regardless of its Source, so inherited image layers are also
    /// reported as referenced.
    /// </summary>
    private static void AddImageLayers(CoverDesignDocument document, HashSet<string> blobs)
    {
        foreach (var layer in document.Layers.OfType<CoverImageLayer>())
            if (!string.IsNullOrWhiteSpace(layer.BlobName))
                blobs.Add(layer.BlobName);
    }
}
