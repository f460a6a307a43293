/*
 * A numbered delivery for a voice offer, with optional notes and its list of delivery tracks,
 * which starts empty on a new instance.
 */
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class VoiceOfferDelivery : BaseEntity
{
    public int VoiceOfferId { get; set; }
    public VoiceOffer VoiceOffer { get; set; }

    public int Version { get; set; }
    public string Notes { get; set; }
    public ICollection<VoiceOfferDeliveryTrack> Tracks { get; set; } = new List<VoiceOfferDeliveryTrack>();
}
