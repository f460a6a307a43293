/*
 * One audio rendering of a story made by a given provider, model and voice, with a version, a
 * status, an error message and an IsActive flag. It owns a collection of tracks. The spend and
 * entitlement fields record who was charged and the role at enqueue time.
 */
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class StoryAudio : BaseEntity
{
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public StoryAudioProvider Provider { get; set; }
    public string Model { get; set; }
    public string VoiceName { get; set; } = string.Empty;
    public int Version { get; set; } = 1;
    public StoryAudioStatus Status { get; set; }
    public string ErrorMessage { get; set; }
    public string StyleProfile { get; set; }
    public bool IsActive { get; set; }

    /// <summary>
    /// SpendKey and EntitlementAuthorId are nullable, while PremiumRoleAtEnqueue is a plain bool
    /// that defaults to false.
    /// </summary>
    public string SpendKey { get; set; }
    public int? EntitlementAuthorId { get; set; }
    public bool PremiumRoleAtEnqueue { get; set; }

    public ICollection<StoryAudioTrack> Tracks { get; set; } = new List<StoryAudioTrack>();
}
