namespace GarreLor.Shared.DTOs.Campaigns;

/// <summary>
/// How a recipient engaged with an earlier campaign, for the audience's source-campaign filter.
/// </summary>
public enum CampaignEngagement
{
    Any,
    NotOpened,
    OpenedNotClicked,
    Clicked,
}
