/*
 * Defines the editable row models the ads management page uses, one per kind of ad record, each
 * mirroring the fields of a shared DTO. Most row types are built by a static From factory that
 * creates an empty row and passes it to Apply, so creating a row and refreshing one after a server
 * reply assign the same fields. ZoneRow and AdverticaZoneRow also have ToDto, which rebuilds a DTO
 * from the row's current field values. Some rows also carry Busy and Status, which no DTO feeds
 * and which Apply leaves untouched.
 */
using Microsoft.AspNetCore.Components;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Pages.Management;

/// <summary>
/// Code-behind for the management <c>/management/ads</c> page.
/// </summary>
public partial class Ads : ComponentBase
{
    private sealed partial class UnitRow
    {
        /// <summary>
        /// Every string property here starts as an empty string rather than null, so bound inputs
        /// have a value before any data arrives.
        /// </summary>
        public string Platform { get; set; } = string.Empty;
        public string Placement { get; set; } = string.Empty;
        public string UnitId { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// Editable row for an AdSense slot, filled from an AdSenseSlotDto.
    /// </summary>
    private sealed class SlotRow
    {
        public int Id { get; set; }
        public string Placement { get; set; } = string.Empty;
        public string SlotId { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Busy and Status belong to the row alone: Apply never assigns them, so a status message
        /// set by the page survives a later Apply with fresh server data.
        /// </summary>
        public bool Busy { get; set; }
        public string? Status { get; set; }

        /// <summary>
        /// Factory that delegates to Apply, so a newly built row and a refreshed row get their
        /// DTO-backed fields from the same assignments.
        /// </summary>
        public static SlotRow From(AdSenseSlotDto dto)
        {
            var row = new SlotRow();
            row.Apply(dto);
            return row;
        }

        /// <summary>
        /// Overwrites the six DTO-backed fields in place and keeps the row object itself, so
        /// anything that holds the row sees the new values.
        /// </summary>
        public void Apply(AdSenseSlotDto dto)
        {
            Id = dto.Id;
            Placement = dto.Placement;
            SlotId = dto.SlotId;
            Description = dto.Description;
            Enabled = dto.Enabled;
            SortOrder = dto.SortOrder;
        }
    }

    /// <summary>
    /// Editable row for an ads.txt seller entry, filled from an AdsTxtSellerDto.
    /// </summary>
    private sealed class SellerRow
    {
        public int Id { get; set; }
        public string Network { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Records { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public bool IncludeInAppAdsTxt { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Notes is the only nullable DTO-backed value in this row, so it can stay null where the
        /// other strings default to empty.
        /// </summary>
        public string? Notes { get; set; }
        public bool Busy { get; set; }
        public string? Status { get; set; }

        public static SellerRow From(AdsTxtSellerDto dto)
        {
            var row = new SellerRow();
            row.Apply(dto);
            return row;
        }

        /// <summary>
        /// Assigns the eight DTO-backed fields and leaves Busy and Status as they were.
        /// </summary>
        public void Apply(AdsTxtSellerDto dto)
        {
            Id = dto.Id;
            Network = dto.Network;
            DisplayName = dto.DisplayName;
            Enabled = dto.Enabled;
            IncludeInAppAdsTxt = dto.IncludeInAppAdsTxt;
            Records = dto.Records;
            SortOrder = dto.SortOrder;
            Notes = dto.Notes;
        }
    }

    /// <summary>
    /// Row for a Monetag zone; unlike SlotRow and SellerRow it can turn its values back into a DTO
    /// through ToDto.
    /// </summary>
    private sealed class ZoneRow
    {
        public int Id { get; set; }
        public string ZoneId { get; set; } = string.Empty;
        public string TagName { get; set; } = string.Empty;
        public string Format { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public string Snippet { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public string Description { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public bool Busy { get; set; }
        public string? Status { get; set; }

        public static ZoneRow From(MonetagZoneDto dto)
        {
            var row = new ZoneRow();
            row.Apply(dto);
            return row;
        }

        public void Apply(MonetagZoneDto dto)
        {
            Id = dto.Id;
            ZoneId = dto.ZoneId;
            TagName = dto.TagName;
            Format = dto.Format;
            Kind = dto.Kind;
            Snippet = dto.Snippet;
            Enabled = dto.Enabled;
            Description = dto.Description;
            SortOrder = dto.SortOrder;
        }

        /// <summary>
        /// Builds a new MonetagZoneDto from the nine fields Apply fills; Busy and Status are left
        /// out, so a From followed by ToDto round trip gives back the same field values.
        /// </summary>
        public MonetagZoneDto ToDto() => new()
        {
            Id = Id,
            ZoneId = ZoneId,
            TagName = TagName,
            Format = Format,
            Kind = Kind,
            Snippet = Snippet,
            Enabled = Enabled,
            Description = Description,
            SortOrder = SortOrder,
        };
    }

    /// <summary>
    /// Row for an Advertica slot, with no Busy or Status fields and no ToDto.
    /// </summary>
    private sealed class AdverticaSlotRow
    {
        public int Id { get; set; }
        public string Placement { get; set; } = string.Empty;
        public string Snippet { get; set; } = string.Empty;
        public string TagName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public int SortOrder { get; set; }

        public static AdverticaSlotRow From(AdverticaSlotDto dto)
        {
            var row = new AdverticaSlotRow();
            row.Apply(dto);
            return row;
        }

        public void Apply(AdverticaSlotDto dto)
        {
            Id = dto.Id;
            Placement = dto.Placement;
            Snippet = dto.Snippet;
            TagName = dto.TagName;
            Description = dto.Description;
            Enabled = dto.Enabled;
            SortOrder = dto.SortOrder;
        }
    }

    /// <summary>
    /// Row for an Advertica zone; it has ToDto but no Busy or Status fields.
    /// </summary>
    private sealed class AdverticaZoneRow
    {
        public int Id { get; set; }
        public string TagName { get; set; } = string.Empty;
        public string Format { get; set; } = string.Empty;
        public string Kind { get; set; } = string.Empty;
        public string Snippet { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public string Description { get; set; } = string.Empty;
        public int SortOrder { get; set; }

        public static AdverticaZoneRow From(AdverticaZoneDto dto)
        {
            var row = new AdverticaZoneRow();
            row.Apply(dto);
            return row;
        }

        public void Apply(AdverticaZoneDto dto)
        {
            Id = dto.Id;
            TagName = dto.TagName;
            Format = dto.Format;
            Kind = dto.Kind;
            Snippet = dto.Snippet;
            Enabled = dto.Enabled;
            Description = dto.Description;
            SortOrder = dto.SortOrder;
        }

        /// <summary>
        /// Mirrors Apply field for field, so the DTO holds the eight values the row currently has.
        /// </summary>
        public AdverticaZoneDto ToDto() => new()
        {
            Id = Id,
            TagName = TagName,
            Format = Format,
            Kind = Kind,
            Snippet = Snippet,
            Enabled = Enabled,
            Description = Description,
            SortOrder = SortOrder,
        };
    }

    /// <summary>
    /// Row for a house ad, holding its text, links, colour settings, language, weight and sort
    /// order.
    /// </summary>
    private sealed class HouseAdRow
    {
        public int Id { get; set; }
        public string Brand { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string TargetUrl { get; set; } = string.Empty;
        public string LogoUrl { get; set; } = string.Empty;
        public string Headline { get; set; } = string.Empty;
        public string SubHeadline { get; set; } = string.Empty;
        public string CallToAction { get; set; } = string.Empty;
        public string GradientStart { get; set; } = string.Empty;
        public string GradientEnd { get; set; } = string.Empty;
        public string AccentColor { get; set; } = string.Empty;
        public string TextColor { get; set; } = string.Empty;
        public string CtaBackground { get; set; } = string.Empty;
        public string CtaTextColor { get; set; } = string.Empty;
        /// <summary>
        /// Language is nullable, so a row can carry no language value at all, unlike the other
        /// strings, which default to empty.
        /// </summary>
        public string? Language { get; set; }
        public bool Enabled { get; set; }
        public int Weight { get; set; }
        public int SortOrder { get; set; }

        public static HouseAdRow From(HouseAdDto dto)
        {
            var row = new HouseAdRow();
            row.Apply(dto);
            return row;
        }

        /// <summary>
        /// Assigns all eighteen properties from the DTO; this row has no extra UI-only fields to
        /// keep.
        /// </summary>
        public void Apply(HouseAdDto dto)
        {
            Id = dto.Id;
            Brand = dto.Brand;
            DisplayName = dto.DisplayName;
            TargetUrl = dto.TargetUrl;
            LogoUrl = dto.LogoUrl;
            Headline = dto.Headline;
            SubHeadline = dto.SubHeadline;
            CallToAction = dto.CallToAction;
            GradientStart = dto.GradientStart;
            GradientEnd = dto.GradientEnd;
            AccentColor = dto.AccentColor;
            TextColor = dto.TextColor;
            CtaBackground = dto.CtaBackground;
            CtaTextColor = dto.CtaTextColor;
            Language = dto.Language;
            Enabled = dto.Enabled;
            Weight = dto.Weight;
            SortOrder = dto.SortOrder;
        }
    }
}
