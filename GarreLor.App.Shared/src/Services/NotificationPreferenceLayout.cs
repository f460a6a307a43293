using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Shared grouping model for the notification-preferences toggle list.
/// The backend sends a FLAT event-type list, so this helper groups it on
/// the CLIENT — the UI gets a scannable sectioned layout instead of one
/// flat list of toggles.
///
/// <para>
/// Anything the backend sends that isn't mapped yet (a new event type
/// before a client release adds a section) still renders — it just lands
/// in <see cref="OtherSectionKey"/> at the bottom. Unknown toggles are never
/// hidden.
/// </para>
/// </summary>
public static class NotificationPreferenceLayout
{
    /// <summary>
    /// The "Other" fallback section for event types the layout doesn't map
    /// yet. Held as a RESOURCE KEY rather than English prose so consumers
    /// can localise the heading.
    /// </summary>
    public const string OtherSectionKey = "Notifications_Preferences_Section_Other";

    /// <summary>
    /// Ordered section list. Each section name is a RESOURCE KEY — not
    /// English prose — so the UI can localise the header the same way it
    /// localises every other string.
    ///
    /// Sections are a UI grouping, not 1:1 with backend categories — e.g.
    /// reader- and writer-side milestones are split because they're
    /// different mental models.
    /// </summary>
    public static readonly IReadOnlyList<(string Section, IReadOnlyList<string> EventTypes)> Sections =
        new (string, IReadOnlyList<string>)[]
        {
            ("Notifications_Preferences_Section_Community", new[]
            {
                "author.followed",
                "story.favorited",
                "story.rated",
                "story.commented",
                "comment.replied",
                "comment.liked",
                "comment.thread_activity",
            }),
            ("Notifications_Preferences_Section_Reading", new[]
            {
                "story.published",
                "story.chapter_published",
                "story.installment_published",
                "story.serial_completed",
                "story.completed",
                "reading.resume_reminder",
                "recommendation.weekly",
            }),
            ("Notifications_Preferences_Section_Writing", new[]
            {
                "story.milestone.reads",
                "story.milestone.favorites",
                "author.milestone.followers",
                "story.audio_ready",
                "story.gift_opened",
            }),
            ("Notifications_Preferences_Section_Trophies", new[]
            {
                "trophy.earned",
            }),
            ("Notifications_Preferences_Section_Voice", new[]
            {
                "voice.clone_ready",
                "voice.clone_failed",
                "voice.rerecord_approved",
                "voice.rerecord_denied",
            }),
            ("Notifications_Preferences_Section_Marketplace", new[]
            {
                "voice.offer_requested",
                "voice.offer_message",
                "voice.offer_quoted",
                "voice.offer_declined",
                "voice.work_delivered",
                "voice.revision_requested",
                "voice.work_approved",
                "voice.payout_setup_needed",
            }),
            // The offer-paid / offer-cancelled events are deliberately NOT
            // shown as toggles: both are mandatory-on, so a toggle would
            // persist a value that then gets ignored (see MandatoryHidden).
            ("Notifications_Preferences_Section_Account", new[]
            {
                "newsletter.daily",
                "newsletter.weekly",
                "user.birthday",
                "support.ticket_replied",
            }),
            ("Notifications_Preferences_Section_Moderation", new[]
            {
                "moderation.content_reported",
                "moderation.content_removed",
                "moderation.warning",
                "moderation.account_blocked",
            }),
            // Staff-only section: the gate lives in BuildGroups, not in the
            // caller, so every host shows the same set. StaffOnly lists the
            // event types that get stripped unless the caller is platform staff.
            ("Notifications_Preferences_Section_Staff", new[]
            {
                "content.blg.article_received",
            }),
        };

    /// <summary>
    /// Event types stripped UNLESS the viewer is platform staff. Stripped
    /// from EVERY section — a non-staff account has no route to these
    /// events, so showing them would just be noise.
    /// </summary>
    public static readonly IReadOnlySet<string> StaffOnly =
        new HashSet<string>(StringComparer.Ordinal) { "content.blg.article_received" };

    /// <summary>
    /// Event types the grouped UI must NOT show as toggles: they are
    /// mandatory-on and a persisted <c>false</c> is ignored, so a toggle
    /// would persist a value that then gets ignored.
    /// </summary>
    public static readonly IReadOnlySet<string> MandatoryHidden =
        new HashSet<string>(StringComparer.Ordinal) { "voice.offer_paid", "voice.offer_cancelled" };

    /// <summary>
    /// Groups <paramref name="availableEventTypes"/> (the backend's flat
    /// list, in backend order) into the section layout, in section order,
    /// filtered to the types the caller actually received. Mandatory-on
    /// types (<see cref="MandatoryHidden"/>) are excluded from every
    /// section; staff-only types (<see cref="StaffOnly"/>) unless
    /// <paramref name="viewerIsPlatformStaff"/>. Sections left empty are
    /// dropped; any received type not in any section lands in a trailing
    /// "Other" group so a backend addition before a client release is still
    /// visible.
    /// </summary>
    public static IReadOnlyList<(string Section, IReadOnlyList<string> EventTypes)> BuildGroups(
        IEnumerable<string> availableEventTypes,
        bool viewerIsPlatformStaff = false)
    {
        // Duplicates in the input collapse here; membership tests are ordinal and case-sensitive.
        var available = new HashSet<string>(
            availableEventTypes.Where(e => !MandatoryHidden.Contains(e)
                && (viewerIsPlatformStaff || !StaffOnly.Contains(e))),
            StringComparer.Ordinal);
        var groups = new List<(string Section, IReadOnlyList<string> EventTypes)>();
        // Records types already given a section so the Other group holds only leftovers.
        var placed = new HashSet<string>(StringComparer.Ordinal);

        foreach (var (section, members) in Sections)
        {
            // Output follows the section's own order, not the backend order; a type listed in two
            // sections would appear in both.
            var types = members.Where(available.Contains).ToList();
            // Empty sections are dropped so no header renders without toggles.
            if (types.Count == 0) continue;
            foreach (var t in types) placed.Add(t);
            groups.Add((section, types));
        }

        // Fallback: backend event types no section claims yet (e.g. a newly
        // added type before a client release maps it). Keeps the no-toggle-
        // left-behind invariant.
        var unplaced = availableEventTypes.Where(e => available.Contains(e) && !placed.Contains(e)).ToList();
        if (unplaced.Count > 0)
        {
            // Always last, after every mapped section.
            groups.Add((OtherSectionKey, unplaced));
        }

        return groups;
    }
}
