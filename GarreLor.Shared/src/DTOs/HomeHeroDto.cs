using System;
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Hero slot for the homepage.
/// <c>Primary</c> is the main card; <c>Carousel</c> holds the items for a multi-slide view.
/// </summary>
public sealed record HomeHeroDto(
    HeroItemDto Primary,
    IReadOnlyList<HeroItemDto> Carousel,
    DateTime GeneratedAt);

/// <summary>
/// Only Story is required; the image and category fields may be null.
/// </summary>
public sealed record HeroItemDto(
    StoryDto Story,
    string? HeroImageUrl,
    string? CategoryName,
    string? CategorySlug,
    string? RootCategorySlug);
