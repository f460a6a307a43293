using System.Text.RegularExpressions;

namespace GarreLor.Shared.Moderation;

/// <summary>
/// Scans short creator-authored text for contact details: email addresses
/// (plain, "[at]"-bracketed or spelled out in words), web links (http/https,
/// www) and bare domains, social handles ("@name" in text that also names a
/// platform), and phone numbers (a run of nine or more digits that carries an
/// international "+" prefix or stands in text that names a platform).
///
/// Every pattern runs with a bounded match timeout.
/// </summary>
public static partial class ContactDetailsDetector
{
    /// <summary>
    /// The budget applies to each regex operation, not to the whole scan. A long input can
    /// therefore take several multiples of 250 ms before it finishes or times out.
    /// </summary>
    private const int MatchTimeoutMs = 250;

    /// <summary>
    /// Returns the contact-detail kinds found in <paramref name="text"/>, or
    /// <see cref="ContactDetailKinds.None"/> for null, blank or clean input.
    /// A pathological input that exceeds the regex match budget returns
    /// <see cref="ContactDetailKinds.Unscannable"/>: an input nobody can scan
    /// must never read as clean.
    /// </summary>
    public static ContactDetailKinds Detect(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return ContactDetailKinds.None;
        }

        // A timeout in any pass discards the kinds found so far. The caller then sees only
        // Unscannable, never a partial result.
        try
        {
            return DetectCore(text);
        }
        catch (RegexMatchTimeoutException)
        {
            return ContactDetailKinds.Unscannable;
        }
    }

    private static ContactDetailKinds DetectCore(string text)
    {
        var kinds = ContactDetailKinds.None;
        // The passes below run on this working copy, which loses each match it blanks. The
        // caller's text is not altered.
        var rest = text;

        // 1. Email addresses. A mailbox at the site's own domain (.com/.de) is
        //    not contact exchange; foreign mailboxes are. Every match is
        //    blanked in place — replacing with a space keeps the surrounding
        //    words from fusing — so the later passes never double-count the
        //    same appearance.
        foreach (var email in new[] { PlainEmail(), BracketObfuscatedEmail(), SpelledOutEmail() })
        {
            // Own-site mailboxes are blanked too, although they are not flagged, so the later link
            // and domain passes cannot flag them.
            rest = email.Replace(rest, m =>
            {
                // The pattern is anchored with "$" and tested against the matched address alone,
                // so only the tail of the address decides.
                if (!OwnSiteMailbox().IsMatch(m.Value))
                {
                    kinds |= ContactDetailKinds.Email;
                }
                return " ";
            });
        }

        // Links to the site itself are not contact exchange either; blank them
        // before the link and domain passes.
        rest = OwnSiteLink().Replace(rest, " ");

        // 2. Links, before the bare-domain pass.
        if (WebLink().IsMatch(rest))
        {
            kinds |= ContactDetailKinds.Url;
        }

        // A bare domain counts unless its second-to-last label is a well-known
        // site.
        foreach (Match domain in BareDomain().Matches(rest))
        {
            if (!IsWellKnownDomain(domain.Value))
            {
                kinds |= ContactDetailKinds.Domain;
                // One foreign domain is enough, so the remaining matches need no check.
                break;
            }
        }

        // 3+4. Handles and phone numbers: a platform name anywhere in the text
        //      gates handles, and lets a long digit run read as a phone number
        //      even without a "+" prefix.
        var mentionsPlatform = PlatformName().IsMatch(rest);
        // A lone "@name" with no platform named is not treated as a handle.
        if (mentionsPlatform && Handle().IsMatch(rest))
        {
            kinds |= ContactDetailKinds.SocialHandle;
        }

        if (HasPhoneNumber(rest, mentionsPlatform))
        {
            kinds |= ContactDetailKinds.PhoneNumber;
        }

        return kinds;
    }

    /// <summary>
    /// Registered labels of well-known sites; a bare domain whose
    /// second-to-last label is one of these is not flagged.
    /// </summary>
    private static readonly HashSet<string> s_wellKnownLabels = new(StringComparer.OrdinalIgnoreCase)
    {
        "amazon", "google", "youtube", "wikipedia", "netflix", "spotify", "apple",
        "audible", "goodreads", "ebay", "thalia", "hugendubel", "kindle",
    };

    private static bool IsWellKnownDomain(string domain)
    {
        var labels = domain.Split('.');
        // Only the second-to-last label counts: "music.amazon.de" yields "amazon" and passes. A
        // name with a single label is never treated as well known.
        return labels.Length >= 2 && s_wellKnownLabels.Contains(labels[^2]);
    }

    /// <summary>
    /// Joins kinds for the verdict field (and log-safe diagnostics):
    /// "email,url,domain,social-handle,phone,unscannable" — the fixed
    /// precedence order, so the string is deterministic.
    /// </summary>
    public static string Describe(ContactDetailKinds kinds)
    {
        var parts = new List<string>(5);
        if (kinds.HasFlag(ContactDetailKinds.Email)) parts.Add("email");
        if (kinds.HasFlag(ContactDetailKinds.Url)) parts.Add("url");
        if (kinds.HasFlag(ContactDetailKinds.Domain)) parts.Add("domain");
        if (kinds.HasFlag(ContactDetailKinds.SocialHandle)) parts.Add("social-handle");
        if (kinds.HasFlag(ContactDetailKinds.PhoneNumber)) parts.Add("phone");
        if (kinds.HasFlag(ContactDetailKinds.Unscannable)) parts.Add("unscannable");
        return string.Join(",", parts);
    }

    private static bool HasPhoneNumber(string text, bool mentionsPlatform)
    {
        foreach (Match run in DigitRun().Matches(text))
        {
            // A run of nine or more digits is a phone number when it carries
            // an international "+" prefix or the text names a platform.
            var digits = run.Value.Count(char.IsAsciiDigit);
            // Separators do not count toward the nine. "+49 (30) 1234-56" holds ten digits and
            // matches, while "12-34-56-78" holds eight and does not, even though the pattern
            // accepts it.
            if (digits >= 9 && (run.Value.StartsWith('+') || mentionsPlatform))
            {
                return true;
            }
        }

        return false;
    }

    // Links to the site's own .com/.de domains, with or without scheme,
    // subdomain and path.
    [GeneratedRegex(@"(?<![a-z0-9-])(?:https?://)?(?:[a-z0-9-]+\.)*garrelor\.(?:com|de)(?:/[^\s@]*)?(?![a-z0-9@-]|\.[a-z0-9])",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex OwnSiteLink();
    [GeneratedRegex(@"(?:@|\bat\b|[\(\[\{]\s*at\s*[\)\]\}])\s*(?:[a-z0-9-]+\.)*garrelor\s*(?:\.|dot|[\(\[\{]\s*dot\s*[\)\]\}])\s*(?:com|de)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex OwnSiteMailbox();

    [GeneratedRegex(@"[a-z0-9._%+-]+@[a-z0-9-]+(?:\.[a-z0-9-]+)*\.[a-z]{2,}",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex PlainEmail();

    // "name[at]domain[dot]tld": the "at" and "dot" separators may be
    // bracketed; a plain "." also separates the domain labels.
    [GeneratedRegex(@"[a-z0-9._%+-]+\s*[\(\[\{]\s*at\s*[\)\]\}]\s*[a-z0-9-]+(?:\s*(?:[\(\[\{]\s*dot\s*[\)\]\}]|\.)\s*[a-z0-9-]+)+",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex BracketObfuscatedEmail();

    [GeneratedRegex(@"\b[a-z0-9._%+-]+\s+at\s+(?:gmail|googlemail|yahoo|hotmail|outlook|icloud|gmx|proton(?:mail)?|aol|yandex)(?:\.(?=[a-z])|\s+dot\s+|\s*[\(\[]\s*dot\s*[\)\]]\s*)[a-z]{2,}\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex SpelledOutEmail();

    // http/https links and "www." hosts.
    [GeneratedRegex(@"\bhttps?://\S+|\bwww\.[a-z0-9-]+\.[a-z]{2,}",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex WebLink();

    // Dot-separated labels ending in one of a fixed list of top-level
    // domains, written all lower-case or all upper-case.
    [GeneratedRegex(@"(?<![@\w.-])(?:[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+(?-i:com|net|org|info|biz|io|co|de|ch|uk|eu|ru|xyz|ly|gg|app|site|online|shop|store|link|art|studio|page|dev|ai|tv|top|club|live|blog|pro|fr|nl|pl|ca|au|COM|NET|ORG|INFO|BIZ|IO|CO|DE|CH|UK|EU|RU|XYZ|LY|GG|APP|SITE|ONLINE|SHOP|STORE|LINK|ART|STUDIO|PAGE|DEV|AI|TV|TOP|CLUB|LIVE|BLOG|PRO|FR|NL|PL|CA|AU)(?![A-Za-z0-9-])",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex BareDomain();

    // Platform names of the contact exchange; one of them in the text gates
    // the handle pass and loosens the phone-number pass.
    [GeneratedRegex(@"\b(?:instagram|insta|telegram|whatsapp|whats\s*app|discord|snapchat|tiktok|twitter|facebook|wechat|kik|skype|linkedin|behance|deviantart|artstation|fiverr|patreon|onlyfans|bluesky)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex PlatformName();

    /// <summary>
    /// The lookbehind skips an "@" that follows a word character, "@" or "." (as in "a@b"), so only
    /// a free-standing "@" starts a handle. A match runs from 2 to 30 characters after the "@".
    /// </summary>
    [GeneratedRegex(@"(?<![\w@.])@[A-Za-z0-9_][A-Za-z0-9_.]{1,29}",
        RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex Handle();

    // A run of digits, optionally "+"-prefixed, held together by spaces,
    // parentheses, dots, slashes or dashes.
    [GeneratedRegex(@"\+?\d[\d\s().\/-]{7,}\d",
        RegexOptions.CultureInvariant, MatchTimeoutMs)]
    private static partial Regex DigitRun();
}
