/*
 * Sealed positional records that only carry analytics figures: sessions per country and per
 * traffic source, reading and engagement counts per category, reading speed with a bucketed
 * distribution, and read counts per time bucket.
 */
namespace GarreLor.Shared.DTOs;

public sealed record AnalyticsCountrySliceDto(string CountryCode, int Sessions);

public sealed record AnalyticsTrafficSourceSliceDto(string Source, int Sessions);

public sealed record AnalyticsCategoryReadingDto(
    int CategoryId,
    string CategoryName,
    int PagesRead,
    long DwellMs,
    int Finishes);

public sealed record AnalyticsCategoryEngagementDto(
    int CategoryId,
    string CategoryName,
    int Reads,
    int Comments,
    int Favorites,
    int Ratings);

public sealed record AnalyticsReadingSpeedBucketDto(string Label, int Count);

/// <summary>
/// Record equality compares Distribution by reference, so two instances whose buckets match but sit
/// in different lists are not equal.
/// </summary>
public sealed record AnalyticsReadingSpeedDto(
    long TotalWords,
    long TotalDwellMs,
    double WordsPerMinute,
    IReadOnlyList<AnalyticsReadingSpeedBucketDto> Distribution);

public sealed record AnalyticsReadingTrendPointDto(
    DateTime BucketStart,
    int Reads,
    int UniqueReaders);
