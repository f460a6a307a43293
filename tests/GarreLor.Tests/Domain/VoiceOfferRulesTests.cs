/*
 * Drives the voice-offer state machine across allowed and refused edges for each actor, and checks
 * the pricing calculator's commission rounding, net clamping and input range checks.
 */
using GarreLor.Domain.Entities;
using GarreLor.Domain.VoiceOffers;

namespace GarreLor.Tests.Domain;

public class VoiceOfferRulesTests
{
    /// <summary>
    /// An edge needs both the right source and target and the right actor. Quoted to
    /// DeclinedBySpeaker is refused even for the speaker. A self-transition is refused, and the
    /// exception carries from, to and actor.
    /// </summary>
    [Theory]
    [InlineData(VoiceOfferStatus.Requested, VoiceOfferStatus.Quoted, VoiceOfferActor.Speaker, true)]
    [InlineData(VoiceOfferStatus.Quoted, VoiceOfferStatus.Expired, VoiceOfferActor.System, true)]
    [InlineData(VoiceOfferStatus.Quoted, VoiceOfferStatus.Expired, VoiceOfferActor.Author, false)]
    [InlineData(VoiceOfferStatus.Quoted, VoiceOfferStatus.DeclinedBySpeaker, VoiceOfferActor.Speaker, false)]
    [InlineData(VoiceOfferStatus.PaidEscrowed, VoiceOfferStatus.Refunded, VoiceOfferActor.Author, true)]
    [InlineData(VoiceOfferStatus.Delivered, VoiceOfferStatus.Delivered, VoiceOfferActor.Speaker, false)]
    public void Transitions_are_guarded_by_edge_and_actor(
        VoiceOfferStatus from, VoiceOfferStatus to, VoiceOfferActor actor, bool allowed)
    {
        var machine = new VoiceOfferStateMachine();
        Assert.Equal(allowed, machine.CanTransition(from, to, actor));
        if (allowed)
        {
            Assert.Equal(to, machine.Transition(from, to, actor));
        }
        else
        {
            var ex = Assert.Throws<InvalidVoiceOfferTransitionException>(() => machine.Transition(from, to, actor));
            Assert.Equal((from, to, actor), (ex.From, ex.To, ex.Actor));
        }
    }

    /// <summary>
    /// Commission is gross × bps / 10000, and net is gross − commission − fee. For 1999 at 1250 bps
    /// the commission is 249.875, which rounds to 250, giving a net of 1749. For 100 at 5000 bps
    /// with an 80 fee, the net would be −30 and clamps to 0.
    /// </summary>
    [Theory]
    [InlineData(10000, 800, 320, 800, 8880)]
    [InlineData(1999, 1250, 0, 250, 1749)]
    [InlineData(100, 5000, 80, 50, 0)]
    public void Pricing_rounds_commission_half_away_and_clamps_net(
        long gross, int bps, long fee, long commission, long net) =>
        Assert.Equal(new PricingBreakdown(commission, net), new VoiceOfferPricingCalculator().Compute(gross, bps, fee));

    [Theory]
    [InlineData(-1, 0, 0)]
    [InlineData(1, 10001, 0)]
    [InlineData(1, 0, -1)]
    public void Pricing_rejects_out_of_range_inputs(long gross, int bps, long fee) =>
        Assert.Throws<ArgumentOutOfRangeException>(() => new VoiceOfferPricingCalculator().Compute(gross, bps, fee));
}
