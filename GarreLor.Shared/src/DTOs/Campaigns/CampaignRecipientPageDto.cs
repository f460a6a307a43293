namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// One page of a campaign's recipient export rows, together with the page it
/// answers for, the page size and the total matching count.
/// </summary>
public sealed record CampaignRecipientPageDto(
    IReadOnlyList<CampaignRecipientRowDto> Items,
    int Page,
    int PageSize,
    int TotalCount);
