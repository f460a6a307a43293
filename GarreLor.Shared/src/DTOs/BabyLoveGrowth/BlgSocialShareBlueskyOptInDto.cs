/*
 * Data transfer object carrying one boolean flag, IncludeBluesky, which defaults to false.
 */
namespace GarreLor.Shared.DTOs.BabyLoveGrowth;

public class BlgSocialShareBlueskyOptInDto
{
    public bool IncludeBluesky { get; set; }
}
