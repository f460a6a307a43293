/*
 * Defines immutable analytics records with value equality: a usage overview whose two staff counts
 * default to zero when omitted, per-day visit counts, top stories, and a premium, free and
 * anonymous session split.
 */
using System;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Aggregated usage metrics.
/// Dwell time is reported in milliseconds.
/// </summary>
public sealed record AnalyticsOverviewDto(
    int TotalVisits,
    int UniqueSessions,
    int UniqueUsers,
    long DwellMs,
    int FinishedStories,
    int PagesRead,
    int StaffSessions = 0,
    int StaffVisits = 0);

/// <summary>
/// Day keeps any time-of-day part it is given, since nothing here truncates it to a date.
/// </summary>
public sealed record AnalyticsDailyPointDto(
    DateTime Day,
    int Visits,
    int UniqueSessions);

public sealed record AnalyticsTopStoryDto(
    int StoryId,
    string Slug,
    string Title,
    int Views,
    int Finishes);

public sealed record AnalyticsPremiumSplitDto(
    int PremiumSessions,
    int FreeSessions,
    int AnonymousSessions);
