using GarreLor.Shared.Text;

namespace GarreLor.App.Shared.Services;

public static class ReadAlongHighlighter
{
    /// <summary>
    /// Index of the sentence being spoken at <paramref name="positionSeconds"/>, when only
    /// the whole chapter's duration and its plaintext length are known.
    ///
    /// <para>The elapsed fraction of <paramref name="totalDurationSeconds"/> is mapped onto
    /// the same fraction of <paramref name="plaintextLength"/>, and the sentence containing
    /// that character offset is returned. A non-positive duration counts as no progress.</para>
    ///
    /// <para>Returns <c>-1</c> when there are no sentences.</para>
    /// </summary>
    public static int ActiveSentenceIndexWholeChapter(
        double positionSeconds,
        double totalDurationSeconds,
        int plaintextLength,
        IReadOnlyList<SentenceRange> sentences)
    {
        if (sentences.Count == 0) return -1;

        // Example: position 30 of 120 seconds over 1000 characters maps to offset 250; positions
        // before 0 or past the end are clamped to offsets 0 and 1000.
        double chapterFraction = totalDurationSeconds <= 0 ? 0 : Clamp01(positionSeconds / totalDurationSeconds);
        return SentenceIndexAt(chapterFraction * plaintextLength, sentences);
    }

    /// <summary>
    /// Index of the sentence being spoken at <paramref name="positionSeconds"/> into a
    /// stream made of <paramref name="segments"/>. Returns <c>-1</c> if there is nothing
    /// to highlight.
    ///
    /// <para>It locates the segment the position is inside by its running sum of durations,
    /// turns that into how far through the segment's text has been spoken, adds that to the
    /// segment's start offset, and returns the sentence containing that character offset.</para>
    /// </summary>
    public static int ActiveSentenceIndex(
        double positionSeconds,
        IReadOnlyList<(int Start, int End, double Duration)> segments,
        IReadOnlyList<SentenceRange> sentences)
    {
        if (segments.Count == 0 || sentences.Count == 0) return -1;

        // Running sum of durations: where each segment starts on the stream's clock.
        var starts = new double[segments.Count];
        starts[0] = 0;
        for (int i = 1; i < segments.Count; i++)
            starts[i] = starts[i - 1] + segments[i - 1].Duration;

        // Find the segment the clock has reached. Past the end of the stream, sit on the
        // last one.
        int active = segments.Count - 1;
        for (int i = 0; i < segments.Count - 1; i++)
        {
            // Strictly less than, so a position exactly on a boundary belongs to the later
            // segment: durations 2 and 3 at position 2 select segment 1.
            if (positionSeconds < starts[i + 1]) { active = i; break; }
        }

        var (segStart, segEnd, duration) = segments[active];
        double charNow;
        // Past the stream's total duration the offset is pinned to the last segment's End, e.g.
        // segment durations 2 and 3 with position 7 give the last End rather than a fraction past
        // it.
        if (positionSeconds >= starts[segments.Count - 1] + segments[segments.Count - 1].Duration)
        {
            charNow = segments[segments.Count - 1].End;
        }
        else
        {
            // A zero-duration segment contributes no progress.
            double frac = duration <= 0 ? 0 : Clamp01((positionSeconds - starts[active]) / duration);
            // Worked example: segment spanning offsets 100 to 200 with duration 4, reached at 1
            // second in, gives frac 0.25 and offset 125.
            charNow = segStart + frac * (segEnd - segStart);
        }
        return SentenceIndexAt(charNow, sentences);
    }

    static int SentenceIndexAt(double charNow, IReadOnlyList<SentenceRange> sentences)
    {
        if (sentences.Count == 0) return -1;
        // Any offset before the first sentence still highlights sentence 0 rather than nothing.
        if (charNow <= sentences[0].Start) return 0;

        // Sentences are sorted and non-overlapping, so the last one whose Start has been
        // reached is the one being spoken.
        int result = 0;
        for (int i = 0; i < sentences.Count; i++)
        {
            // Linear scan; stops at the first sentence starting past the offset, so an offset past
            // every sentence returns the last index.
            if (sentences[i].Start > charNow) break;
            result = i;
        }
        return result;
    }

    static double Clamp01(double value) => value < 0 ? 0 : value > 1 ? 1 : value;
}
