using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Countdown banner shown on profiles and story pages whose author has
/// asked for deletion. Renders nothing when <see cref="NoticeAt"/> is
/// null, so pages can drop the component in unconditionally. Shows the
/// date the content becomes unavailable and the number of days left;
/// at 0 the line flips to a final "last day" message.
/// </summary>
public class DeletionNoticeBanner : ComponentBase
{
    [Inject] private IStringLocalizer<DeletionNoticeResource> L { get; set; } = null!;

    [Parameter] public DateTime? NoticeAt { get; set; }
    [Parameter] public DeletionNoticeSubject Subject { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null NoticeAt renders nothing at all.
        if (NoticeAt is not DateTime noticeAt)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "deletion-notice");
        builder.AddAttribute(2, "data-testid", "deletion-notice");
        builder.AddAttribute(3, "role", "status");
        builder.AddMarkupContent(4,
            "<svg class=\"deletion-notice__icon\" xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
            + "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle>"
            + "<polyline points=\"12 6 12 12 16 14\"></polyline></svg>");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "deletion-notice__text");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "deletion-notice__headline");
        builder.AddContent(9, Headline(noticeAt));
        builder.CloseElement();

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "deletion-notice__countdown");
        builder.AddContent(12, Countdown(noticeAt));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private string Headline(DateTime noticeAt)
    {
        // Short date pattern of the current UI culture; the value is formatted as given, without
        // time zone conversion.
        var dateText = noticeAt.ToString("d", System.Globalization.CultureInfo.CurrentUICulture);
        return Subject == DeletionNoticeSubject.Profile
            ? L["DeletionNotice_ProfileUnavailableOn", dateText]
            : L["DeletionNotice_StoryUnavailableOn", dateText];
    }

    private string Countdown(DateTime noticeAt)
    {
        // Rounds partial days up against UtcNow, so 2.1 days remaining shows 3 and 0.4 shows 1;
        // NoticeAt is compared as a UTC time.
        var days = (int)Math.Ceiling((noticeAt - DateTime.UtcNow).TotalDays);
        // Zero or past deadlines both show the last-day line instead of a negative count.
        if (days <= 0)
        {
            return L["DeletionNotice_LastDay"];
        }
        // One day gets its own resource so the singular can be worded apart from the plural form.
        return days == 1
            ? L["DeletionNotice_OneDayLeft"]
            : L["DeletionNotice_DaysLeft", days];
    }
}
