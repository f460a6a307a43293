namespace GarreLor.App.Shared.Services;

/// <summary>
/// Converts recorder amplitude samples into the dBFS <see cref="RecorderLevel"/>
/// model. Pure and platform-free so the native recorders (Android's
/// <c>getMaxAmplitude</c>, iOS's <c>AVAudioRecorder.averagePower</c>) are the only
/// platform-specific bit, and the math itself is unit-testable.
/// </summary>
public static class VoiceLevelMath
{
    /// <summary>
    /// Floor used when a sample is silent. Avoids <c>log(0)</c>; -96 dB is the
    /// 16-bit noise floor and reads as "silence" to anyone who looks at the gauge.
    /// </summary>
    public const double SilenceFloorDbfs = -96.0;

    /// <summary>
    /// dBFS above which the chunk is reported as "clipping". One dB below the
    /// digital full-scale ceiling — anything closer is essentially
    /// indistinguishable from clipping on a 16-bit capture.
    /// </summary>
    public const double ClippingThresholdDbfs = -1.0;

    /// <summary>
    /// Converts a normalised linear amplitude (0.0–1.0, where 1.0 is full
    /// scale) to dBFS. The clamp at -96 dB pins the floor for armed-but-silent
    /// input.
    /// </summary>
    public static double ToDbfs(double linear)
    {
        if (linear <= 0)
        {
            return SilenceFloorDbfs;
        }

        // Example: 0.5 gives 20 × log10(0.5) ≈ -6.02 dBFS; 1.0 gives 0, and inputs above 1 give
        // positive values that are not clamped.
        var db = 20.0 * Math.Log10(linear);
        // 20 * Math.Log10(1e-5) = -100; clamping to -96 keeps the meaningful range.
        return Math.Max(db, SilenceFloorDbfs);
    }

    /// <summary>
    /// Converts a <c>MediaRecorder.getMaxAmplitude()</c> sample (linear,
    /// <c>0..32767</c>) to dBFS. The input is in the 16-bit signed PCM scale,
    /// so we normalise to <c>[0,1]</c> first. Zero (silent input) returns the
    /// floor; negative values defensively map to the floor too.
    /// </summary>
    public static double AndroidAmplitudeToDbfs(int maxAmplitude)
    {
        if (maxAmplitude <= 0)
        {
            return SilenceFloorDbfs;
        }

        // Dividing by 32767 maps full scale to exactly 0 dBFS; for example 3277 gives about 0.1,
        // which is -20 dBFS.
        return ToDbfs(maxAmplitude / 32767.0);
    }

    /// <summary>
    /// Returns the smoothed noise floor. The caller's existing floor and the
    /// candidate chunk's level are both dBFS numbers; the floor moves toward
    /// the chunk's level on <b>downward</b> samples only — louder chunks
    /// don't reset it. Non-finite candidates are ignored.
    /// </summary>
    public static double UpdateNoiseFloor(double currentFloorDbfs, double candidateDbfs)
    {
        if (!double.IsFinite(candidateDbfs))
        {
            return currentFloorDbfs;
        }

        // Only lower values move the floor, so a single very quiet chunk can pin it down until the
        // caller resets it.
        return candidateDbfs < currentFloorDbfs ? candidateDbfs : currentFloorDbfs;
    }

    /// <summary>
    /// Assembles a <see cref="RecorderLevel"/> from this chunk's peak/rms plus
    /// the running noise floor. <see cref="RecorderLevel.IsClipping"/> is
    /// decided here (peak &gt; <see cref="ClippingThresholdDbfs"/>) rather than on
    /// the platform so the threshold is one number across iOS/Android.
    /// </summary>
    public static RecorderLevel BuildLevel(double peakDbfs, double rmsDbfs, double noiseFloorDbfs)
    {
        // The comparison is strict, so a peak of exactly -1.0 dBFS is not reported as clipping.
        return new RecorderLevel(
            rmsDbfs,
            peakDbfs,
            Clipping: peakDbfs > ClippingThresholdDbfs,
            NoiseFloorDbfs: noiseFloorDbfs);
    }
}
