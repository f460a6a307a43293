using System;
using GarreLor.Domain.Entities;
namespace GarreLor.Domain.VoiceOffers
{
    /// <summary>
    /// Raised for any (from, to, actor) the product has not ratified. A dedicated exception,
    /// not an <see cref="System.InvalidOperationException"/>, so tests, handlers and the UI
    /// can react to one type.
    /// </summary>
    public sealed class InvalidVoiceOfferTransitionException : Exception
    {
        public InvalidVoiceOfferTransitionException(VoiceOfferStatus from, VoiceOfferStatus to, VoiceOfferActor actor)
            : base($"Illegal voice offer transition from {from} to {to} by actor {actor}.")
        {
            From = from;
            To = to;
            Actor = actor;
        }

        public VoiceOfferStatus From { get; }

        public VoiceOfferStatus To { get; }

        public VoiceOfferActor Actor { get; }
    }

    /// <summary>
    /// Pure transition guard for <see cref="VoiceOfferStatus"/> — no database, no Stripe, no
    /// notifications. A Domain class — not an entity member — so tests can run without EF Core.
    /// </summary>
    public sealed class VoiceOfferStateMachine
    {
        /// <summary>
        /// The exhaustive list of legal edges. There is deliberately no
        /// Quoted→DeclinedBySpeaker: once the speaker has quoted, pulling back is a
        /// withdrawal, not a decline — and no DeclinedBySpeaker→WithdrawnByAuthor either,
        /// because a speaker who declines has nothing left to take back.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<(VoiceOfferStatus, VoiceOfferStatus, VoiceOfferActor)> s_allowed = new()
        {
            (VoiceOfferStatus.Requested, VoiceOfferStatus.Quoted, VoiceOfferActor.Speaker),
            (VoiceOfferStatus.Requested, VoiceOfferStatus.DeclinedBySpeaker, VoiceOfferActor.Speaker),
            (VoiceOfferStatus.Requested, VoiceOfferStatus.WithdrawnByAuthor, VoiceOfferActor.Author),

            (VoiceOfferStatus.Quoted, VoiceOfferStatus.Accepted, VoiceOfferActor.Author),
            (VoiceOfferStatus.Quoted, VoiceOfferStatus.QuoteRejected, VoiceOfferActor.Author),
            (VoiceOfferStatus.Quoted, VoiceOfferStatus.Expired, VoiceOfferActor.System),

            (VoiceOfferStatus.Accepted, VoiceOfferStatus.PaidEscrowed, VoiceOfferActor.System),
            (VoiceOfferStatus.Accepted, VoiceOfferStatus.WithdrawnByAuthor, VoiceOfferActor.Author),

            (VoiceOfferStatus.PaidEscrowed, VoiceOfferStatus.Refunded, VoiceOfferActor.System),
            (VoiceOfferStatus.PaidEscrowed, VoiceOfferStatus.Refunded, VoiceOfferActor.Author),
            (VoiceOfferStatus.PaidEscrowed, VoiceOfferStatus.InProgress, VoiceOfferActor.Speaker),

            (VoiceOfferStatus.InProgress, VoiceOfferStatus.Delivered, VoiceOfferActor.Speaker),

            (VoiceOfferStatus.RevisionRequested, VoiceOfferStatus.Delivered, VoiceOfferActor.Speaker),

            (VoiceOfferStatus.Delivered, VoiceOfferStatus.RevisionRequested, VoiceOfferActor.Author),
            (VoiceOfferStatus.Delivered, VoiceOfferStatus.Approved, VoiceOfferActor.Author),
            (VoiceOfferStatus.Delivered, VoiceOfferStatus.Approved, VoiceOfferActor.System),

            (VoiceOfferStatus.Approved, VoiceOfferStatus.Completed, VoiceOfferActor.System),
        };

        /// <summary>
        /// Legality depends on the actor as well as the edge. Quoted→Expired is allowed only for
        /// System, so the same edge requested by an Author is refused.
        /// </summary>
        public bool CanTransition(VoiceOfferStatus from, VoiceOfferStatus to, VoiceOfferActor actor)
            => s_allowed.Contains((from, to, actor));

        public VoiceOfferStatus Transition(VoiceOfferStatus from, VoiceOfferStatus to, VoiceOfferActor actor)
        {
            // Only a ratified triple passes; any other triple, a no-op edge such as
            // Delivered→Delivered included, throws the dedicated exception.
            if (!CanTransition(from, to, actor))
            {
                throw new InvalidVoiceOfferTransitionException(from, to, actor);
            }

            return to;
        }
    }
}
