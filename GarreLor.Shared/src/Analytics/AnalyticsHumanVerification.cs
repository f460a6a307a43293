namespace GarreLor.Shared.Analytics;

using System.Linq.Expressions;
using GarreLor.Domain.Entities;

/// <summary>Human counting: a session counts when it carries a client signal or belongs to a signed-in user;
/// an event counts when it has a user or its session counts.</summary>

public static class AnalyticsHumanVerification
{
    /// <summary>
    /// A signed-in user counts even without a client signal.
    /// </summary>
    public static readonly Expression<Func<AnalyticsSession, bool>> IsHumanSession =
        s => s.HasClientSignal || s.UserId != null;

    public const string CoverageStartEventKind = "browser_verified";

    /// <summary>
    /// An event with no session and no user never counts as human.
    /// </summary>
    public static readonly Expression<Func<AnalyticsEvent, bool>> IsHumanEvent =
        e => e.UserId != null
             || (e.Session != null && (e.Session.HasClientSignal || e.Session.UserId != null));

    /// <summary>
    /// Built by negating the body of IsHumanEvent with the same parameters, so the two filters
    /// always stay exact complements.
    /// </summary>
    public static readonly Expression<Func<AnalyticsEvent, bool>> IsNotHumanEvent =
        Expression.Lambda<Func<AnalyticsEvent, bool>>(
            Expression.Not(IsHumanEvent.Body),
            IsHumanEvent.Parameters);
}
