namespace GarreLor.App.Services;

/// <summary>
/// Pure bitmap-decode sizing policy. No platform dependency: callers pass the source
/// dimensions and apply the result to the real decode.
/// </summary>
public static class BitmapSampling
{
    /// <summary>Bytes per pixel of an ARGB_8888 bitmap.</summary>
    public const int ArgB8888BytesPerPixel = 4;

    /// <summary>
    /// The largest power-of-two sample size that keeps both decoded dimensions at or above
    /// the requested target. Returns 1 for non-positive inputs or when the source already
    /// fits the target.
    /// </summary>
    public static int InSampleSizeFor(int sourceWidth, int sourceHeight, int targetWidth, int targetHeight)
    {
        // Any zero or negative dimension means no downsampling, rather than dividing by zero.
        if (sourceWidth <= 0 || sourceHeight <= 0 || targetWidth <= 0 || targetHeight <= 0) return 1;
        var sample = 1;
        if (sourceHeight > targetHeight || sourceWidth > targetWidth)
        {
            // The halves are compared instead of the full size, so the result keeps both sides at
            // or above the target. For example, 4000x3000 with a 1000x1000 target gives sample 2,
            // a decode of 2000x1500. Sample 4 would give 750 height.
            var halfHeight = sourceHeight / 2;
            var halfWidth = sourceWidth / 2;
            // Keep doubling while both halved dimensions still reach the target.
            while (halfHeight / sample >= targetHeight && halfWidth / sample >= targetWidth)
            {
                sample *= 2;
            }
        }
        return sample;
    }

    /// <summary>
    /// The sampled output DIMENSION for a sourceDimension: <c>sourceDimension / sampleSize</c>,
    /// floored at 1.
    /// </summary>
    public static int SampledDimension(int sourceDimension, int sampleSize)
    {
        // A non-positive source gives 0 rather than the floor of 1, so DecodedBytes is 0 for
        // invalid input.
        if (sourceDimension <= 0) return 0;
        // The sample size is clamped to at least 1, so zero or negative values do not divide by
        // zero. For example, 3 with sample 4 gives 1, not 0.
        return Math.Max(1, sourceDimension / Math.Max(1, sampleSize));
    }

    /// <summary>
    /// Pixel-buffer bytes of a sampled ARGB_8888 decode.
    /// </summary>
    public static long DecodedBytes(int sourceWidth, int sourceHeight, int sampleSize)
    {
        // The first factor is cast to long before multiplying, so large decodes do not overflow
        // int. For example, 2000*1500*4 = 12,000,000 bytes.
        return (long)SampledDimension(sourceWidth, sampleSize)
            * SampledDimension(sourceHeight, sampleSize) * ArgB8888BytesPerPixel;
    }
}
