/*
 * Builds the markup of the ads administration page by hand with a RenderTreeBuilder, and puts all
 * of it inside an AuthGate that is given the Marketing.Administer policy. When the page has
 * loaded, it shows a jump nav, an EditForm holding the settings sections that are bound to _form,
 * and six further collapsible sections after the form. Each of those six has its own loading and
 * failure flags and its own save handlers. Every input writes its change straight back into _form
 * or into the row object it edits, and the next render reads those values again. The helpers at
 * the end each claim a fixed block of sequence numbers above a base, so callers space their bases
 * far enough apart for those blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Pages.Management;

public partial class Ads : ComponentBase
{
    /// <summary>
    /// Attribute name added with no value to each element this file opens. The helpers add it
    /// themselves, and elements opened directly add it at one of their own sequence numbers.
    /// </summary>
    private const string CssScope = "b-7ucqlsdafb";

    /// <summary>
    /// Class for the explanatory paragraphs. They are usually paired with the note role.
    /// </summary>
    private const string NoteClass = "ads-admin-page__note";

    /// <summary>
    /// Class for the lede paragraph under a subheading. OpenCard also uses it for the card
    /// heading's lede.
    /// </summary>
    private const string LedeClass = "ads-admin-page__section-lede";

    private const string SubheadClass = "ads-admin-page__subhead";

    /// <summary>
    /// Base class for loading, empty and status lines. These are paired with the status role.
    /// </summary>
    private const string StatusClass = "ads-admin-page__status";

    /// <summary>
    /// Keeps the base status class and adds an error modifier, so failure messages keep the status
    /// styling. Wherever it is used it is paired with the alert role.
    /// </summary>
    private const string ErrorStatusClass = "ads-admin-page__status ads-admin-page__status--error";

    /// <summary>
    /// Used both for the revenue share note and for the Advertica warnings that carry the alert
    /// role.
    /// </summary>
    private const string RevenueNoteClass = "ads-admin-page__revenue-note";

    /// <summary>
    /// Wrapper class for each row of buttons and save status. Every section opens it with
    /// OpenTagged and closes it itself.
    /// </summary>
    private const string ActionRowClass = "ads-admin-page__action-row";

    /// <summary>
    /// Shared by the snippet textareas for Advertica slots, zones and the service worker script,
    /// and by the Monetag snippet field.
    /// </summary>
    private const string SnippetClass = "os-input ads-admin-page__snippet";

    /// <summary>
    /// Renders none of the page directly. The whole page goes to AuthGate as its ChildContent,
    /// along with the policy name and a test id for the denied state. BuildGatedContent only runs
    /// if AuthGate renders that child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AuthGate>(0);
        builder.AddComponentParameter(1, "Policy", "Marketing.Administer");
        builder.AddComponentParameter(2, "DeniedTestId", "management-gate-denied");
        // The method group is cast to RenderFragment so it is passed as a delegate. The delegate
        // is later called with whatever builder renders the gate's content.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildGatedContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the title and header, then one of three states picked by _loading and _loadFailed,
    /// checked in that order: a loading line, a load error, or the full page. Loading wins when
    /// both flags are set. The bases are spaced (10, 20, 30, ... 200, 300) because each helper uses
    /// a block above its base. For example, AddText at 30 uses 30 to 35.
    /// </summary>
    private void BuildGatedContent(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        // PageTitle takes its text as a child fragment. The inner lambda writes only text, so its
        // sequence 0 does not clash with the outer numbers.
        b.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Localized("PageTitle"))));
        b.CloseComponent();

        // The root div of the page. The last CloseElement in this method closes it, after
        // whichever state branch ran.
        OpenTagged(b, 10, "div", "ads-admin-page", null, "ads-admin-page");
        OpenTagged(b, 20, "header", "ads-admin-page__head", null, null);
        AddText(b, 30, "h1", null, null, null, Localized("PageTitle"));
        AddText(b, 40, "p", "ads-admin-page__lede", null, null, Localized("PageDescription"));
        // Closes the header opened at 20. The h1 and the lede closed themselves inside AddText.
        b.CloseElement();

        if (_loading)
        {
            // Shown only while _loading is true. Nothing else of the page renders until the flag
            // clears.
            AddText(b, 50, "p", StatusClass, "status", null, Localized("Loading"));
        }
        else if (_loadFailed)
        {
            // Takes effect only when _loading is false. The test id lets this failure be told
            // apart from the per-section load errors.
            AddText(b, 60, "p", ErrorStatusClass, "alert", "ads-admin-load-error", Localized("LoadFailed"));
        }
        else
        {
            // The jump nav renders only in the loaded state, ahead of the form and the sections.
            BuildJumpNav(b);

            // Only the settings sections sit inside the EditForm. Its Model is _form, and a valid
            // submit calls SaveAsync. Save buttons inside the form use type button so they do not
            // submit it.
            b.OpenComponent<EditForm>(200);
            b.AddComponentParameter(201, "Model", _form);
            b.AddComponentParameter(202, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveAsync));
            // The EditContext argument is ignored and BuildSettingsForm is returned as the
            // fragment. The form content therefore reads _form directly instead of going through
            // the context.
            b.AddAttribute(203, "ChildContent", (RenderFragment<EditContext>)(_ => BuildSettingsForm));
            b.CloseComponent();

            // These six sections render after the EditForm closes, so they are outside the form
            // and save through their own handlers. All of them start closed. Bases step by 10
            // because AddCollapsible uses base to base+7.
            AddCollapsible(b, 300, "adsense", "Section_AdSense", "Section_AdSense_Lede", AdSenseChip, AdSenseChipTone, false, BuildAdSenseSection);
            AddCollapsible(b, 310, "advertica", "Section_Advertica", "Section_Advertica_Lede", AdverticaChip, AdverticaChipTone, false, BuildAdverticaSection);
            AddCollapsible(b, 320, "houseads", "Section_HouseAds", "Section_HouseAds_Lede", HouseAdsChip, HouseAdsChipTone, false, BuildHouseAdsSection);
            AddCollapsible(b, 330, "admob", "Section_AdMob", "Section_AdMob_Lede", AdMobChip, AdMobChipTone, false, BuildAdMobSection);
            AddCollapsible(b, 340, "adstxt", "Section_AdsTxt", "Section_AdsTxt_Lede", AdsTxtChip, AdsTxtChipTone, false, BuildAdsTxtSection);
            AddCollapsible(b, 350, "monetag", "Section_Monetag", "Section_Monetag_Lede", MonetagChip, MonetagChipTone, false, BuildMonetagSection);
        }

        b.CloseElement();
    }

    /// <summary>
    /// Builds one link per entry from NavSections, in the order it yields them, pointing at
    /// "#section-" plus the entry id. For example, id "audio" gives href "#section-audio" and test
    /// id "ads-jump-audio".
    /// </summary>
    private void BuildJumpNav(RenderTreeBuilder b)
    {
        b.OpenElement(100, "nav");
        b.AddAttribute(101, "class", "ads-admin-page__jump");
        b.AddAttribute(102, "aria-label", Localized("JumpNav_Label"));
        b.AddAttribute(103, "data-testid", "ads-jump-nav");
        // The nav's attributes take 101 to 104, so the list opened at 105 uses 105 to 109 for its
        // own attributes.
        b.AddAttribute(104, CssScope);
        OpenTagged(b, 105, "ul", "ads-admin-page__jump-list", null, null);

        // Every item reuses sequence numbers 110 to 135. The loop body is one source position, and
        // repeated content in a diff takes the same numbers on each pass.
        foreach (var (id, title, chip, tone) in NavSections())
        {
            b.OpenElement(110, "li");
            b.AddAttribute(111, CssScope);
            b.OpenElement(112, "a");
            b.AddAttribute(113, "class", "ads-admin-page__jump-link");
            b.AddAttribute(114, "href", "#section-" + id);
            b.AddAttribute(115, "data-testid", "ads-jump-" + id);
            b.AddAttribute(116, CssScope);
            AddText(b, 120, "span", "ads-admin-page__jump-title", null, null, title);
            // Chips that are null, empty or whitespace are left out, so that entry shows only its
            // title.
            if (!string.IsNullOrWhiteSpace(chip))
            {
                // The chip class is the base jump-chip class plus whatever class JumpChipClass
                // returns for the tone.
                AddText(b, 130, "span", "ads-admin-page__jump-chip " + JumpChipClass(tone), null, null, chip);
            }

            // Closes the link and then the list item. Both were opened by hand above.
            b.CloseElement();
            b.CloseElement();
        }

        // Closes the list and then the nav, in reverse order of opening.
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Rendered as the EditForm's child content, so every control here writes into _form, the form
    /// model. The Web section is the only one set to open by default. The chapter-one chip is
    /// formatted here from the current page count, so after an edit it shows the new count on the
    /// next render.
    /// </summary>
    private void BuildSettingsForm(RenderTreeBuilder b)
    {
        // The base numbers 0, 10, 20, 30 and 40 restart inside the form fragment, because it is
        // rendered with its own builder.
        AddCollapsible(b, 0, "web", "Section_Web", "Section_Web_Lede", WebChip, WebChipTone, true, BuildWebSection);
        AddCollapsible(b, 10, "reader-interstitial", "Section_ReaderInterstitial", "Section_ReaderInterstitial_Lede", ReaderInterstitialChip, ReaderInterstitialChipTone, false, BuildReaderInterstitialSection);
        AddCollapsible(
            b,
            20,
            "chapter-one-prose",
            "Section_ChapterOneProse",
            "Section_ChapterOneProse_Lede",
            string.Format(L["Chip_ChapterOneProsePages"].Value, _form.ChapterOneProsePageCount),
            CollapsibleChipTone.Neutral,
            false,
            BuildChapterOneProseSection);
        AddCollapsible(b, 30, "mobile", "Section_Mobile", "Section_Mobile_Lede", MobileChip, MobileChipTone, false, BuildMobileSection);
        AddCollapsible(b, 40, "audio", "Section_Audio", "Section_Audio_Lede", AudioChip, AudioChipTone, false, BuildAudioSection);

        // The closing action card for the whole form: the revenue note, the submit button and the
        // form-wide save status.
        OpenTagged(b, 50, "section", "ads-admin-page__section os-card ads-admin-page__actions", null, null);
        AddText(b, 60, "p", RevenueNoteClass, "note", null, Localized("RevenueShareNote"));
        OpenTagged(b, 70, "div", ActionRowClass, null, null);
        // The only submit button on the page. It gets no click handler (null), so clicking it
        // submits the EditForm, which calls SaveAsync when validation passes. While _busy is true
        // it is disabled and shows the Saving text.
        AddButton(b, 80, "submit", "os-btn os-btn--primary", _busy, null, "ads-save", _busy ? Localized("Saving") : Localized("Save"));
        // AddStatus renders nothing while _status is null or empty.
        AddStatus(b, 90, _status, "ads-save-status");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Radio choices set _form.WebDisplay from WebNetworks, and the two toggles set the web test
    /// mode and Monetag flags. These are fields of the EditForm model, and this section has no
    /// button of its own.
    /// </summary>
    private void BuildWebSection(RenderTreeBuilder b)
    {
        // OpenCard opens the section element and leaves it open. The CloseElement at the end of
        // this method closes it.
        OpenCard(b, "web", Localized("Section_Web"), Localized("Section_Web_Lede"), null);

        b.OpenElement(20, "ul");
        b.AddAttribute(21, "class", "ads-admin-page__choices");
        b.AddAttribute(22, "role", "radiogroup");
        // Points at the h2 that OpenCard gives the id "ads-section-web", so the heading names the
        // radiogroup.
        b.AddAttribute(23, "aria-labelledby", "ads-section-web");
        b.AddAttribute(24, CssScope);
        foreach (var net in WebNetworks)
        {
            // A radio is checked when its network equals _form.WebDisplay by ordinal comparison,
            // and choosing it assigns that network. The foreach variable is new on each pass, so
            // each closure sets its own network. The test id lowercases the value, so a network
            // "Abc" gives "ads-web-abc".
            AddChoice(b, 30, "web-display", net, _form.WebDisplay == net, () => _form.WebDisplay = net, "ads-web-" + net.ToLowerInvariant(), WebLabel(net), true, WebMeta(net));
        }

        b.CloseElement();

        // Toggle bases 60 and 90 leave room for AddToggle's block of base to base+26.
        AddToggle(b, 60, _form.WebTestMode, value => _form.WebTestMode = value, "ads-web-testmode", Localized("TestMode_Label"), Localized("TestMode_Web_Lede"));
        AddToggle(b, 90, _form.WebMonetagEnabled, value => _form.WebMonetagEnabled = value, "ads-web-monetag-enabled", Localized("MonetagEnabled_Label"), Localized("MonetagEnabled_Lede"));
        b.CloseElement();
    }

    /// <summary>
    /// Sits inside the EditForm but saves on its own. Its button has type button and calls
    /// SaveReaderInterstitialAsync, and its busy flag and status are kept apart from the form's
    /// _busy and _status. The bases fit each helper's block: the toggle at 20 uses 20 to 46, the
    /// field at 50 uses 50 to 96, the toggle at 100 uses up to 126, and the field at 130 uses up to
    /// 176.
    /// </summary>
    private void BuildReaderInterstitialSection(RenderTreeBuilder b)
    {
        OpenCard(b, "reader-interstitial", Localized("Section_ReaderInterstitial"), Localized("Section_ReaderInterstitial_Lede"), null);

        AddToggle(
            b,
            20,
            _form.ReaderInterstitialEnabled,
            value => _form.ReaderInterstitialEnabled = value,
            "ads-reader-interstitial-enabled",
            Localized("ReaderInterstitialEnabled_Label"),
            Localized("ReaderInterstitialEnabled_Lede"));

        // The change handler passes the text through ParsePagesBetween, and that method's result
        // is what gets stored. The min 2 and step 1 attributes only shape the browser's number
        // control.
        AddField(
            b,
            50,
            Localized("ReaderInterstitialPagesBetween_Label"),
            (fb, s) => AddControl(
                fb,
                s,
                "input",
                "number",
                "os-input",
                _form.ReaderInterstitialPagesBetween,
                e => _form.ReaderInterstitialPagesBetween = ParsePagesBetween(e.Value?.ToString()),
                "ads-reader-interstitial-pages-between",
                ("min", "2"),
                ("step", "1"),
                ("disabled", !_form.ReaderInterstitialEnabled)),
            Localized("ReaderInterstitialPagesBetween_Lede"));

        AddToggle(
            b,
            100,
            _form.InterstitialPostImpressionDismissEnabled,
            value => _form.InterstitialPostImpressionDismissEnabled = value,
            "ads-interstitial-dismiss-enabled",
            Localized("InterstitialPostImpressionDismissEnabled_Label"),
            Localized("InterstitialPostImpressionDismissEnabled_Lede"));

        // Follows the same pattern as the pages field: ParseInterstitialCeilingSeconds decides the
        // stored value, while min 30, max 600 and step 1 only limit the browser control. The field
        // is disabled while post-impression dismiss is off.
        AddField(
            b,
            130,
            Localized("InterstitialPostImpressionCeilingSeconds_Label"),
            (fb, s) => AddControl(
                fb,
                s,
                "input",
                "number",
                "os-input",
                _form.InterstitialPostImpressionCeilingSeconds,
                e => _form.InterstitialPostImpressionCeilingSeconds = ParseInterstitialCeilingSeconds(e.Value?.ToString()),
                "ads-interstitial-ceiling-seconds",
                ("min", "30"),
                ("max", "600"),
                ("step", "1"),
                ("disabled", !_form.InterstitialPostImpressionDismissEnabled)),
            Localized("InterstitialPostImpressionCeilingSeconds_Lede"));

        // The note sits at 180 to 185, after the ceiling field's block ends at 176.
        AddText(b, 180, "p", NoteClass, "note", "ads-reader-interstitial-old-build-note", Localized("ReaderInterstitialOldBuildNote"));

        OpenTagged(b, 190, "div", ActionRowClass, null, null);
        // Type button stops this in-form button from submitting the EditForm. The click runs
        // SaveReaderInterstitialAsync through the async OnClick overload.
        AddButton(
            b,
            200,
            "button",
            "os-btn os-btn--primary",
            _readerInterstitialBusy,
            OnClick(SaveReaderInterstitialAsync),
            "ads-reader-interstitial-save",
            _readerInterstitialBusy ? Localized("Saving") : Localized("ReaderInterstitial_Save"));
        AddStatus(b, 210, _readerInterstitialStatus, "ads-reader-interstitial-status");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Opens a plain section with an aria-label instead of calling OpenCard, so it has no card
    /// heading or test id of its own. It has its own save button with a busy and status pair, like
    /// the reader interstitial section.
    /// </summary>
    private void BuildChapterOneProseSection(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "aria-label", Localized("Section_ChapterOneProse"));
        b.AddAttribute(2, CssScope);

        // The count goes through ParseChapterOneProsePageCount, and min 1 and max 10 only limit
        // the browser control. The stored count also feeds the chip text built in
        // BuildSettingsForm.
        AddField(
            b,
            10,
            Localized("ChapterOneProsePageCount_Label"),
            (fb, s) => AddControl(
                fb,
                s,
                "input",
                "number",
                "os-input",
                _form.ChapterOneProsePageCount,
                e => _form.ChapterOneProsePageCount = ParseChapterOneProsePageCount(e.Value?.ToString()),
                "ads-chapter-one-prose-page-count",
                ("min", "1"),
                ("max", "10")),
            Localized("ChapterOneProsePageCount_Lede"));

        // The action row starts at 60, after the field's block of 10 to 56.
        OpenTagged(b, 60, "div", ActionRowClass, null, null);
        // Type button keeps this button from submitting the surrounding EditForm. Its label
        // switches while _chapterOneProseBusy is true.
        AddButton(
            b,
            70,
            "button",
            "os-btn os-btn--primary",
            _chapterOneProseBusy,
            OnClick(SaveChapterOneProseAsync),
            "ads-chapter-one-prose-save",
            _chapterOneProseBusy ? Localized("Saving") : Localized("ChapterOneProse_Save"));
        AddStatus(b, 80, _chapterOneProseStatus, "ads-chapter-one-prose-status");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Four test-mode toggles share one hint text, which is fetched once into mobileLede. Their
    /// bases step by 30 (30, 60, 90, 120) because each toggle uses 27 numbers.
    /// </summary>
    private void BuildMobileSection(RenderTreeBuilder b)
    {
        OpenCard(b, "mobile", Localized("Section_Mobile"), Localized("Section_Mobile_Lede"), null);

        // This note comes before the toggles and carries its own test id.
        AddText(b, 20, "p", NoteClass, "note", "ads-mobile-fixed-note", Localized("Section_Mobile_FixedNetworkNote"));

        var mobileLede = Localized("TestMode_Mobile_Lede");
        AddToggle(b, 30, _form.AndroidTestMode, value => _form.AndroidTestMode = value, "ads-mobile-testmode-android", Localized("TestMode_Android_Label"), mobileLede);
        AddToggle(b, 60, _form.IosTestMode, value => _form.IosTestMode = value, "ads-mobile-testmode-ios", Localized("TestMode_Ios_Label"), mobileLede);
        AddToggle(b, 90, _form.MacTestMode, value => _form.MacTestMode = value, "ads-mobile-testmode-mac", Localized("TestMode_Mac_Label"), mobileLede);
        AddToggle(b, 120, _form.WindowsTestMode, value => _form.WindowsTestMode = value, "ads-mobile-testmode-windows", Localized("TestMode_Windows_Label"), mobileLede);

        // Placed at 150, after the last toggle's block of 120 to 146.
        AddText(b, 150, "p", NoteClass, "note", "ads-mobile-mac-windows-inert-note", Localized("TestMode_MacWindows_InertNote"));
        b.CloseElement();
    }

    /// <summary>
    /// Radio choices set _form.AudioProvider from AudioNetworks, with no meta line. A textarea
    /// edits AudioVastTagUrl, and a not-configured line appears while that value is blank. The list
    /// of requirements at the end is fixed localized text.
    /// </summary>
    private void BuildAudioSection(RenderTreeBuilder b)
    {
        OpenCard(b, "audio", Localized("Section_Audio"), Localized("Section_Audio_Lede"), "audio-ads-section");

        AddText(b, 20, "p", NoteClass, "note", null, Localized("Section_Audio_RestartNote"));
        // A div with the warning classes, unlike the plain paragraph note above it.
        AddText(b, 30, "div", "ads-admin-page__warning ads-admin-page__warning--policy", "note", "audio-consent-note", Localized("Audio_ConsentNote"));

        b.OpenElement(40, "ul");
        b.AddAttribute(41, "class", "ads-admin-page__choices");
        b.AddAttribute(42, "role", "radiogroup");
        // Points at the h2 id "ads-section-audio" that OpenCard set for this section.
        b.AddAttribute(43, "aria-labelledby", "ads-section-audio");
        b.AddAttribute(44, CssScope);
        foreach (var net in AudioNetworks)
        {
            // withMeta is false, so each choice is only the radio and its label.
            AddChoice(b, 50, "audio-provider", net, _form.AudioProvider == net, () => _form.AudioProvider = net, "ads-audio-" + net.ToLowerInvariant(), AudioLabel(net), false, null);
        }

        b.CloseElement();

        AddText(b, 80, "h3", SubheadClass, null, null, Localized("Audio_TagUrl_Title"));
        AddText(b, 90, "p", NoteClass, "note", null, Localized("Audio_TagUrl_Lede"));

        AddField(
            b,
            100,
            Localized("Audio_TagUrl_Label"),
            (fb, s) => AddControl(
                fb,
                s,
                "textarea",
                null,
                "os-input ads-admin-page__tagurl",
                _form.AudioVastTagUrl,
                e => _form.AudioVastTagUrl = TextOf(e),
                "audio-vast-tagurl",
                ("rows", "4"),
                ("spellcheck", "false")),
            Localized("Audio_TagUrl_Hint"));

        // Checked against the current _form value on each render, so the line disappears once the
        // change event stores text that is not blank.
        if (string.IsNullOrWhiteSpace(_form.AudioVastTagUrl))
        {
            AddText(b, 150, "p", "ads-admin-page__slot-summary", null, "audio-tagurl-unset", Localized("Audio_TagUrl_NotConfigured"));
        }

        // The list starts at 160, after the field block of 100 to 146 and the optional line at 150
        // to 155.
        OpenTagged(b, 160, "ul", "ads-admin-page__requirements", null, null);
        AddText(b, 170, "li", null, null, null, Localized("Audio_TagUrl_Req_AdType"));
        AddText(b, 180, "li", null, null, null, Localized("Audio_TagUrl_Req_Env"));
        AddText(b, 190, "li", null, null, null, Localized("Audio_TagUrl_Req_Vpmute"));
        AddText(b, 200, "li", null, null, null, Localized("Audio_TagUrl_Req_Gdpr"));
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Has two parts: an auto-ads toggle with its own save through SaveAutoAdsAsync, then the slot
    /// list built from _slotsLoading, _slotsLoadFailed and _slots. Each slot row edits its own
    /// object and saves alone through SaveSlotAsync, and its Busy and Status live on that slot.
    /// </summary>
    private void BuildAdSenseSection(RenderTreeBuilder b)
    {
        OpenCard(b, "adsense", Localized("Section_AdSense"), Localized("Section_AdSense_Lede"), "adsense-section");

        // Writes _form.WebAutoAdsEnabled, but this section sits outside the EditForm, so the value
        // is saved by the auto-ads button below.
        AddToggle(b, 20, _form.WebAutoAdsEnabled, value => _form.WebAutoAdsEnabled = value, "adsense-auto-ads-enabled", Localized("AutoAds_Label"), Localized("AutoAds_Lede"));
        AddText(b, 50, "p", NoteClass, "note", null, Localized("AutoAds_DashboardNote"));
        AddText(b, 60, "p", NoteClass, "note", null, Localized("AutoAds_NoSlotsNote"));

        OpenTagged(b, 70, "div", ActionRowClass, null, null);
        AddButton(
            b,
            80,
            "button",
            "os-btn os-btn--primary",
            _autoAdsBusy,
            OnClick(SaveAutoAdsAsync),
            "adsense-auto-ads-save",
            _autoAdsBusy ? Localized("Saving") : Localized("AutoAds_Save"));
        AddStatus(b, 90, _autoAdsStatus, "adsense-auto-ads-status");
        b.CloseElement();

        AddText(b, 100, "h3", SubheadClass, null, null, Localized("AdSense_Slots_Title"));
        AddText(b, 110, "p", NoteClass, "note", null, Localized("AdSense_Slots_Lede"));

        // Loading is checked before failure. The summary and the list are built only when both
        // flags are false.
        if (_slotsLoading)
        {
            AddText(b, 120, "p", StatusClass, "status", null, Localized("AdSense_Loading"));
        }
        else if (_slotsLoadFailed)
        {
            AddText(b, 130, "p", ErrorStatusClass, "alert", "adsense-load-error", Localized("AdSense_LoadFailed"));
        }
        else
        {
            // The localizer's argument indexer formats the summary with ConfiguredSlotCount and
            // _slots.Count, for example 2 and 5.
            AddText(b, 140, "p", "ads-admin-page__slot-summary", null, "adsense-slot-summary", L["AdSense_Summary", ConfiguredSlotCount, _slots.Count]);

            OpenTagged(b, 150, "ul", "ads-admin-page__slots", null, null);
            foreach (var slot in _slots)
            {
                // SlotKey supplies the string part of every test id in this row.
                var key = SlotKey(slot);
                OpenTagged(b, 160, "li", "ads-admin-page__slot", null, "adsense-slot-" + key);
                // Keys the list item by the slot object itself. When _slots changes, the diff
                // matches rows to the same objects instead of by position, so each input stays
                // with its slot.
                b.SetKey(slot);

                OpenTagged(b, 170, "div", "ads-admin-page__slot-head", null, null);
                AddText(b, 180, "code", "ads-admin-page__slot-key", null, null, slot.Placement);
                // An id that is only whitespace counts as unset, so the slot keeps the unset badge
                // until a non-blank id is entered.
                if (string.IsNullOrWhiteSpace(slot.SlotId))
                {
                    AddText(b, 190, "span", "ads-admin-page__slot-badge ads-admin-page__slot-badge--unset", null, "adsense-unset-" + key, Localized("AdSense_NotConfigured"));
                }
                else
                {
                    AddText(b, 200, "span", "ads-admin-page__slot-badge ads-admin-page__slot-badge--set", null, "adsense-set-" + key, Localized("AdSense_Configured"));
                }

                b.CloseElement();

                // The description is rendered as text content.
                AddText(b, 210, "p", "ads-admin-page__slot-description", null, null, slot.Description);

                AddField(
                    b,
                    220,
                    Localized("AdSense_SlotId_Label"),
                    (fb, s) => AddControl(
                        fb,
                        s,
                        "input",
                        "text",
                        "os-input ads-admin-page__slot-input",
                        slot.SlotId,
                        e => UpdateSlotId(slot, TextOf(e)),
                        "adsense-slotid-" + key,
                        ("inputmode", "numeric"),
                        ("spellcheck", "false")),
                    Localized("AdSense_SlotId_Hint"));

                // Only writes Enabled onto the slot. This code saves nothing until that slot's own
                // button runs SaveSlotAsync.
                AddToggle(b, 270, slot.Enabled, value => slot.Enabled = value, "adsense-enabled-" + key, Localized("AdSense_Enabled_Label"), Localized("AdSense_Enabled_Hint"));

                OpenTagged(b, 300, "div", ActionRowClass, null, null);
                AddButton(
                    b,
                    310,
                    "button",
                    "os-btn os-btn-primary",
                    slot.Busy,
                    OnClick(() => SaveSlotAsync(slot)),
                    "adsense-save-" + key,
                    slot.Busy ? Localized("AdSense_Saving") : Localized("AdSense_Save"));
                // Shows the slot's own Status, and shows nothing when it is empty.
                AddStatus(b, 320, slot.Status, "adsense-status-" + key);
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();

            // The empty message comes after the list, so zero slots render an empty list followed
            // by this status line.
            if (_slots.Count == 0)
            {
                AddText(b, 330, "p", StatusClass, "status", "adsense-empty", Localized("AdSense_Empty"));
            }
        }

        b.CloseElement();
    }

    /// <summary>
    /// Has three parts: the per-placement slots, tag zones with a master switch and warnings, and
    /// the choice of service worker owner. Slots and zones both depend on _adverticaLoading and
    /// _adverticaLoadFailed, while the headings, warnings and service worker part render in every
    /// state. All slot and zone save buttons share the single _adverticaBusy flag.
    /// </summary>
    private void BuildAdverticaSection(RenderTreeBuilder b)
    {
        OpenCard(b, "advertica", Localized("Section_Advertica"), Localized("Section_Advertica_Lede"), "advertica-section");

        AddText(b, 20, "p", NoteClass, "note", "advertica-activation-note", Localized("Advertica_ActivationNote"));
        AddText(b, 30, "h3", SubheadClass, null, null, Localized("Advertica_Slots_Title"));
        AddText(b, 40, "p", LedeClass, null, null, Localized("Advertica_Slots_Lede"));

        if (_adverticaLoading)
        {
            AddText(b, 50, "p", StatusClass, "status", null, Localized("Loading"));
        }
        else if (_adverticaLoadFailed)
        {
            AddText(b, 60, "p", ErrorStatusClass, "alert", "advertica-load-error", Localized("LoadFailed"));
        }
        else
        {
            // Formats with string.Format instead of the localizer's argument indexer. Placeholder
            // {0} is the configured count and {1} is the total.
            AddText(
                b,
                70,
                "p",
                NoteClass,
                "note",
                "advertica-slot-summary",
                string.Format(Localized("Advertica_Slots_Summary"), ConfiguredAdverticaSlotCount, _adverticaSlots.Count));

            OpenTagged(b, 80, "ul", "ads-admin-page__slots", null, null);
            foreach (var slot in _adverticaSlots)
            {
                // These rows have their placement in the test id but call no SetKey.
                OpenTagged(b, 90, "li", "ads-admin-page__slot", null, "advertica-slot-" + slot.Placement);

                OpenTagged(b, 100, "div", "ads-admin-page__slot-head", null, null);
                AddText(b, 110, "strong", null, null, null, slot.Placement);
                // The tag name element is added only when TagName is not blank.
                if (!string.IsNullOrWhiteSpace(slot.TagName))
                {
                    AddText(b, 120, "code", "ads-admin-page__slot-tagname", null, null, slot.TagName);
                }

                b.CloseElement();

                AddText(b, 130, "p", "ads-admin-page__slot-desc", null, null, slot.Description);

                AddToggle(b, 140, slot.Enabled, value => slot.Enabled = value, "advertica-slot-enabled-" + slot.Placement, Localized("Advertica_Slot_Enabled"), Localized("Advertica_Slot_Enabled_Hint"));

                // The snippet textarea is added without AddField, so no label element wraps it.
                // Its base of 170 uses 170 to 185, with two extra attributes at 173 and 174.
                AddControl(
                    b,
                    170,
                    "textarea",
                    null,
                    SnippetClass,
                    slot.Snippet,
                    e => slot.Snippet = TextOf(e),
                    "advertica-slot-snippet-" + slot.Placement,
                    ("rows", "3"),
                    ("placeholder", Localized("Advertica_Slot_Placeholder")));

                // Reads the current Snippet, so the not-configured note goes away on the render
                // after text is entered.
                if (string.IsNullOrWhiteSpace(slot.Snippet))
                {
                    AddText(b, 190, "p", NoteClass, "note", "advertica-slot-unset-" + slot.Placement, Localized("Advertica_Slot_NotConfigured"));
                }

                OpenTagged(b, 200, "div", ActionRowClass, null, null);
                // The label is always the plain Save text, and the busy flag is shared, so every
                // slot and zone save button is disabled together while _adverticaBusy is true.
                AddButton(b, 210, "button", "os-btn os-btn--secondary", _adverticaBusy, OnClick(() => SaveAdverticaSlotAsync(slot)), "advertica-slot-save-" + slot.Placement, Localized("Save"));
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();
        }

        // Renders whatever the load state is, outside the guarded slot branch above.
        AddText(b, 220, "h3", SubheadClass, null, null, Localized("Advertica_Zones_Title"));
        AddText(b, 230, "p", LedeClass, null, null, Localized("Advertica_Zones_Lede"));

        // Writes _form.WebAdverticaZonesEnabled even though this section is outside the EditForm.
        // The overlap warning below reads the same flag.
        AddToggle(
            b,
            240,
            _form.WebAdverticaZonesEnabled,
            value => _form.WebAdverticaZonesEnabled = value,
            "advertica-zones-master",
            Localized("Advertica_ZonesMaster_Label"),
            Localized("Advertica_ZonesMaster_Lede"));

        if (_adverticaPolicyRisks.Count > 0)
        {
            // Joins the TagName of every zone in _adverticaPolicyRisks with commas. For example,
            // zones "a" and "b" give "a, b" as argument {0}.
            AddText(
                b,
                270,
                "p",
                RevenueNoteClass,
                "alert",
                "advertica-policy-risk",
                string.Format(Localized("Advertica_PolicyRiskWarning"), string.Join(", ", _adverticaPolicyRisks.Select(z => z.TagName))));
        }

        if (_adverticaCollisions.Count > 0)
        {
            // Works the same way over _adverticaCollisions, using each collision's Format.
            AddText(
                b,
                280,
                "p",
                RevenueNoteClass,
                "alert",
                "advertica-collision",
                string.Format(Localized("Advertica_CollisionWarning"), string.Join(", ", _adverticaCollisions.Select(c => c.Format))));
        }

        // Shown when both the zones master switch and the web Monetag flag in _form are on. Both
        // are unsaved form values, so the warning follows edits at once.
        if (_form.WebAdverticaZonesEnabled && _form.WebMonetagEnabled)
        {
            AddText(b, 290, "p", RevenueNoteClass, "alert", "advertica-monetag-overlap", Localized("Advertica_MonetagOverlapWarning"));
        }

        // Repeats the load guard, because the zone list sits after headings and warnings that
        // render in any state.
        if (!_adverticaLoading && !_adverticaLoadFailed)
        {
            OpenTagged(b, 300, "ul", "ads-admin-page__zones", null, null);
            foreach (var zone in _adverticaZones)
            {
                // Each zone is identified by its TagName in the test ids.
                OpenTagged(b, 310, "li", "ads-admin-page__zone", null, "advertica-zone-" + zone.TagName);

                OpenTagged(b, 320, "div", "ads-admin-page__slot-head", null, null);
                AddText(b, 330, "strong", null, null, null, zone.TagName);
                AddText(b, 340, "code", "ads-admin-page__slot-tagname", null, null, zone.Format);
                b.CloseElement();

                AddText(b, 350, "p", "ads-admin-page__slot-desc", null, null, zone.Description);

                // Zones whose Kind equals DirectLink, ignoring case, get an extra note.
                if (string.Equals(zone.Kind, "DirectLink", StringComparison.OrdinalIgnoreCase))
                {
                    AddText(b, 360, "p", NoteClass, "note", "advertica-zone-directlink-" + zone.TagName, Localized("Advertica_Zone_DirectLinkNote"));
                }

                AddToggle(
                    b,
                    370,
                    zone.Enabled,
                    value => OnAdverticaZoneEnabledChanged(zone, value),
                    "advertica-zone-enabled-" + zone.TagName,
                    Localized("Advertica_Zone_Enabled"),
                    Localized("Advertica_Zone_Enabled_Hint"));

                AddControl(
                    b,
                    400,
                    "textarea",
                    null,
                    SnippetClass,
                    zone.Snippet,
                    e => zone.Snippet = TextOf(e),
                    "advertica-zone-snippet-" + zone.TagName,
                    ("rows", "3"),
                    ("placeholder", Localized("Advertica_Zone_Placeholder")));

                OpenTagged(b, 420, "div", ActionRowClass, null, null);
                // The captured zone decides what SaveAdverticaZoneAsync saves. The button is
                // disabled by the shared _adverticaBusy.
                AddButton(b, 430, "button", "os-btn os-btn--secondary", _adverticaBusy, OnClick(() => SaveAdverticaZoneAsync(zone)), "advertica-zone-save-" + zone.TagName, Localized("Save"));
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();
        }

        AddText(b, 440, "h3", SubheadClass, null, null, Localized("Advertica_ServiceWorker_Title"));
        AddText(b, 450, "p", LedeClass, null, null, Localized("Advertica_ServiceWorker_Lede"));

        // Uses aria-label with the subheading text, because this group has no element id to point
        // at.
        b.OpenElement(460, "ul");
        b.AddAttribute(461, "class", "ads-admin-page__choices");
        b.AddAttribute(462, "role", "radiogroup");
        b.AddAttribute(463, "aria-label", Localized("Advertica_ServiceWorker_Title"));
        b.AddAttribute(464, CssScope);
        foreach (var owner in ServiceWorkerOwners)
        {
            // Owner values are shown raw as labels, with no localization. ServiceWorkerOwnerMeta
            // supplies the meta line, and all radios share the group name sw-owner.
            AddChoice(
                b,
                470,
                "sw-owner",
                owner,
                _form.WebServiceWorkerOwner == owner,
                () => _form.WebServiceWorkerOwner = owner,
                "advertica-sw-owner-" + owner.ToLowerInvariant(),
                owner,
                true,
                ServiceWorkerOwnerMeta(owner));
        }

        b.CloseElement();

        // The script textarea appears only while the selected owner is Advertica, compared without
        // regard to case. Its handler stores e.Value?.ToString() directly, so a missing value is
        // stored as null and not as the empty string TextOf would give.
        if (string.Equals(_form.WebServiceWorkerOwner, "Advertica", StringComparison.OrdinalIgnoreCase))
        {
            AddControl(
                b,
                500,
                "textarea",
                null,
                SnippetClass,
                _form.WebServiceWorkerScript,
                e => _form.WebServiceWorkerScript = e.Value?.ToString(),
                "advertica-sw-script",
                ("rows", "4"),
                ("placeholder", Localized("Advertica_ServiceWorker_Placeholder")));
        }

        // Warns when the Monetag flag is on and the owner is anything other than Monetag,
        // including an unset owner.
        if (!string.Equals(_form.WebServiceWorkerOwner, "Monetag", StringComparison.OrdinalIgnoreCase) && _form.WebMonetagEnabled)
        {
            AddText(b, 520, "p", RevenueNoteClass, "alert", "advertica-sw-monetag-warning", Localized("Advertica_ServiceWorker_MonetagWarning"));
        }

        AddText(b, 530, "p", NoteClass, "note", null, Localized("Advertica_ServiceWorker_SaveNote"));
        b.CloseElement();
    }

    /// <summary>
    /// Inside one load guard, renders a picker for the stats window, a stats table for _houseStats
    /// and an editor for each house ad in _houseAds. The window buttons call
    /// ChangeHouseStatsWindowAsync. Each ad saves through SaveHouseAdAsync, and every save button
    /// is disabled while the shared _houseBusy is set.
    /// </summary>
    private void BuildHouseAdsSection(RenderTreeBuilder b)
    {
        OpenCard(b, "houseads", Localized("Section_HouseAds"), Localized("Section_HouseAds_Lede"), "house-ads-section");

        // The consent note comes before the load guard, so it shows in every state.
        AddText(b, 20, "p", NoteClass, "note", "house-ads-consent-note", Localized("HouseAds_ConsentNote"));

        if (_houseLoading)
        {
            AddText(b, 30, "p", StatusClass, "status", null, Localized("Loading"));
        }
        else if (_houseLoadFailed)
        {
            AddText(b, 40, "p", ErrorStatusClass, "alert", "house-ads-load-error", Localized("LoadFailed"));
        }
        else
        {
            AddText(b, 50, "h3", SubheadClass, null, null, Localized("HouseAds_Stats_Title"));

            OpenTagged(b, 60, "div", ActionRowClass, null, null);
            foreach (var window in StatWindows)
            {
                // The window equal to _houseStatsDays is marked pressed and styled primary, and
                // the others are secondary.
                var selected = _houseStatsDays == window;
                b.OpenElement(70, "button");
                b.AddAttribute(71, "type", "button");
                b.AddAttribute(72, "class", "os-btn " + (selected ? "os-btn--primary" : "os-btn--secondary"));
                b.AddAttribute(73, "aria-pressed", selected ? "true" : "false");
                // Each closure captures its own window value, because the foreach variable is new
                // on each pass.
                b.AddAttribute(74, "onclick", OnClick(() => ChangeHouseStatsWindowAsync(window)));
                b.AddAttribute(75, "data-testid", $"house-stats-window-{window}");
                b.AddAttribute(76, CssScope);
                // The window number fills {0}. For example, a window of 7 also gives the test id
                // "house-stats-window-7".
                b.AddContent(77, string.Format(Localized("HouseAds_Stats_Days"), window));
                b.CloseElement();
            }

            b.CloseElement();

            // An empty stats list replaces the whole table with a note. The creatives editor below
            // still renders.
            if (_houseStats.Count == 0)
            {
                AddText(b, 80, "p", NoteClass, "note", "house-stats-empty", Localized("HouseAds_Stats_Empty"));
            }
            else
            {
                OpenTagged(b, 90, "table", "ads-admin-page__stats", null, "house-stats-table");
                OpenTagged(b, 100, "thead", null, null, null);
                OpenTagged(b, 110, "tr", null, null, null);
                AddHeaderCell(b, 120, "col", Localized("HouseAds_Stats_Brand"));
                AddHeaderCell(b, 130, "col", Localized("HouseAds_Stats_Impressions"));
                AddHeaderCell(b, 140, "col", Localized("HouseAds_Stats_Clicks"));
                AddHeaderCell(b, 150, "col", Localized("HouseAds_Stats_Ctr"));
                b.CloseElement();
                b.CloseElement();

                OpenTagged(b, 160, "tbody", null, null, null);
                foreach (var stat in _houseStats)
                {
                    // Rows are identified by Brand in the test ids.
                    OpenTagged(b, 170, "tr", null, null, "house-stats-row-" + stat.Brand);

                    b.OpenElement(180, "th");
                    b.AddAttribute(181, "scope", "row");
                    b.AddAttribute(182, CssScope);
                    b.AddContent(183, stat.DisplayName);
                    // Disabled brands get an off marker inside the row header, after the name.
                    if (!stat.Enabled)
                    {
                        AddText(b, 190, "span", "ads-admin-page__stats-off", null, null, Localized("HouseAds_Stats_Off"));
                    }

                    b.CloseElement();

                    // N0 groups digits with no decimals in the current culture. For example, 12345
                    // becomes "12,345" under en-US.
                    AddText(b, 200, "td", null, null, null, stat.Impressions.ToString("N0"));
                    AddText(b, 210, "td", null, null, null, stat.Clicks.ToString("N0"));
                    // P2 scales by 100 and shows two decimals. For example, 0.0345 gives "3.45%"
                    // under en-US. A null rate shows the no-data text instead of zero.
                    AddText(
                        b,
                        220,
                        "td",
                        null,
                        null,
                        "house-stats-ctr-" + stat.Brand,
                        stat.ClickThroughRate.HasValue ? stat.ClickThroughRate.Value.ToString("P2") : Localized("HouseAds_Stats_NoData"));
                    b.CloseElement();
                }

                b.CloseElement();
                b.CloseElement();
            }

            // The creatives heading sits outside the empty-stats branch, so it renders whether or
            // not there are stats.
            AddText(b, 230, "h3", SubheadClass, null, null, Localized("HouseAds_Creatives_Title"));
            AddText(b, 240, "p", LedeClass, null, null, Localized("HouseAds_Creatives_Lede"));

            OpenTagged(b, 250, "ul", "ads-admin-page__slots", null, null);
            foreach (var ad in _houseAds)
            {
                OpenTagged(b, 260, "li", "ads-admin-page__slot", null, "house-ad-" + ad.Brand);

                OpenTagged(b, 270, "div", "ads-admin-page__slot-head", null, null);
                AddText(b, 280, "strong", null, null, null, ad.DisplayName);
                // A null Language shows the localized any-language text. L[...].Value is used
                // because ?? needs a string on both sides.
                AddText(b, 290, "code", "ads-admin-page__slot-tagname", null, null, ad.Language ?? L["HouseAds_AnyLanguage"].Value);
                b.CloseElement();

                AddToggle(b, 300, ad.Enabled, value => ad.Enabled = value, "house-ad-enabled-" + ad.Brand, Localized("HouseAds_Enabled"), Localized("HouseAds_Enabled_Hint"));

                // The ad fields are spaced 50 apart (330, 380, ... 530) because AddField uses 47
                // numbers.
                AddField(
                    b,
                    330,
                    Localized("HouseAds_Headline"),
                    (fb, s) => AddControl(fb, s, "input", "text", "os-input", ad.Headline, e => ad.Headline = TextOf(e), "house-ad-headline-" + ad.Brand),
                    null);

                AddField(
                    b,
                    380,
                    Localized("HouseAds_SubHeadline"),
                    (fb, s) => AddControl(fb, s, "input", "text", "os-input", ad.SubHeadline, e => ad.SubHeadline = TextOf(e), "house-ad-sub-" + ad.Brand),
                    null);

                AddField(
                    b,
                    430,
                    Localized("HouseAds_Cta"),
                    (fb, s) => AddControl(fb, s, "input", "text", "os-input", ad.CallToAction, e => ad.CallToAction = TextOf(e), "house-ad-cta-" + ad.Brand),
                    null);

                AddField(
                    b,
                    480,
                    Localized("HouseAds_TargetUrl"),
                    (fb, s) => AddControl(fb, s, "input", "url", "os-input", ad.TargetUrl, e => ad.TargetUrl = TextOf(e), "house-ad-target-" + ad.Brand),
                    null);

                // Weight passes the raw e.Value object to ParseWeight, unlike the text fields that
                // go through TextOf.
                AddField(
                    b,
                    530,
                    Localized("HouseAds_Weight"),
                    (fb, s) => AddControl(fb, s, "input", "number", "os-input", ad.Weight, e => ad.Weight = ParseWeight(e.Value), "house-ad-weight-" + ad.Brand, ("min", "1")),
                    Localized("HouseAds_Weight_Hint"));

                OpenTagged(b, 580, "div", ActionRowClass, null, null);
                // The lambda captures this pass's ad, so each button saves its own creative.
                AddButton(b, 590, "button", "os-btn os-btn--secondary", _houseBusy, OnClick(() => SaveHouseAdAsync(ad)), "house-ad-save-" + ad.Brand, Localized("Save"));
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Shows a fixed warning block, two app id fields with their own save through SaveAppIdsAsync,
    /// and then ad units grouped by platform in the order of AdMobPlatforms.All. Units carry their
    /// own Busy and Status and save one at a time through SaveUnitAsync.
    /// </summary>
    private void BuildAdMobSection(RenderTreeBuilder b)
    {
        OpenCard(b, "admob", Localized("Section_AdMob"), Localized("Section_AdMob_Lede"), "admob-section");

        // A warning block with the alert role, holding a title, a body, a list and a footer. It
        // renders in every load state.
        OpenTagged(b, 20, "div", "ads-admin-page__warning ads-admin-page__warning--policy", "alert", "admob-not-wired-warning");
        AddText(b, 30, "strong", null, null, null, Localized("AdMob_NotWired_Title"));
        AddText(b, 40, "p", null, null, null, Localized("AdMob_NotWired_Body"));
        OpenTagged(b, 50, "ul", null, null, null);
        AddText(b, 60, "li", null, null, null, Localized("AdMob_NotWired_Item_Sdk"));
        AddText(b, 70, "li", null, null, null, Localized("AdMob_NotWired_Item_Manifest"));
        AddText(b, 80, "li", null, null, null, Localized("AdMob_NotWired_Item_Plist"));
        AddText(b, 90, "li", null, null, null, Localized("AdMob_NotWired_Item_Cmp"));
        b.CloseElement();
        AddText(b, 100, "small", null, null, null, Localized("AdMob_NotWired_Footer"));
        b.CloseElement();

        AddText(b, 110, "h3", SubheadClass, null, null, Localized("AdMob_AppIds_Title"));
        AddText(b, 120, "p", NoteClass, "note", null, Localized("AdMob_AppIds_Lede"));
        AddText(b, 130, "div", "ads-admin-page__warning ads-admin-page__warning--buildtime", "note", "admob-appid-buildtime-warning", Localized("AdMob_AppIds_BuildTimeWarning"));

        // The grid wraps the two app id fields at 150 and 200, which use 150 to 196 and 200 to
        // 246.
        OpenTagged(b, 140, "div", "ads-admin-page__appid-grid", null, null);
        AddField(
            b,
            150,
            Localized("AdMob_AndroidAppId_Label"),
            (fb, s) => AddControl(
                fb,
                s,
                "input",
                "text",
                "os-input",
                _form.MobileAdMobAndroidAppId,
                e => _form.MobileAdMobAndroidAppId = TextOf(e),
                "admob-android-app-id",
                ("spellcheck", "false")),
            Localized("AdMob_AndroidAppId_Hint"));
        AddField(
            b,
            200,
            Localized("AdMob_IosAppId_Label"),
            (fb, s) => AddControl(
                fb,
                s,
                "input",
                "text",
                "os-input",
                _form.MobileAdMobIosAppId,
                e => _form.MobileAdMobIosAppId = TextOf(e),
                "admob-ios-app-id",
                ("spellcheck", "false")),
            Localized("AdMob_IosAppId_Hint"));
        b.CloseElement();

        // The action row starts at 250, after the grid's fields.
        OpenTagged(b, 250, "div", ActionRowClass, null, null);
        AddButton(
            b,
            260,
            "button",
            "os-btn os-btn--primary",
            _appIdsBusy,
            OnClick(SaveAppIdsAsync),
            "admob-appids-save",
            _appIdsBusy ? Localized("Saving") : Localized("AdMob_AppIds_Save"));
        AddStatus(b, 270, _appIdsStatus, "admob-appids-status");
        b.CloseElement();

        AddText(b, 280, "p", NoteClass, "note", "admob-testmode-note", Localized("AdMob_TestMode_Note"));
        AddText(b, 290, "h3", SubheadClass, null, null, Localized("AdMob_Units_Title"));
        AddText(b, 300, "p", NoteClass, "note", null, Localized("AdMob_Units_Lede"));

        // The checks run in order: loading, then failure, then an empty _units list. Only a
        // non-empty list reaches the platform groups, so zero units show one empty line instead of
        // empty groups.
        if (_unitsLoading)
        {
            AddText(b, 310, "p", StatusClass, "status", null, Localized("AdMob_Loading"));
        }
        else if (_unitsLoadFailed)
        {
            AddText(b, 320, "p", ErrorStatusClass, "alert", "admob-load-error", Localized("AdMob_LoadFailed"));
        }
        else if (_units.Count == 0)
        {
            AddText(b, 330, "p", StatusClass, "status", "admob-empty", Localized("AdMob_Empty"));
        }
        else
        {
            // Every platform in AdMobPlatforms.All gets a group even when UnitsFor returns none
            // for it. In that case the summary shows zero of zero and the list is empty.
            foreach (var platform in AdMobPlatforms.All)
            {
                var units = UnitsFor(platform);
                var platformKey = PlatformKey(platform);

                OpenTagged(b, 340, "div", "ads-admin-page__platform", null, "admob-platform-" + platformKey);
                AddText(b, 350, "h4", "ads-admin-page__platform-head", null, null, PlatformLabel(platform));
                // The summary passes ConfiguredUnitCount(platform) and the number of units for
                // that platform, for example 1 and 3.
                AddText(b, 360, "p", "ads-admin-page__slot-summary", null, "admob-summary-" + platformKey, L["AdMob_Summary", ConfiguredUnitCount(platform), units.Count]);

                OpenTagged(b, 370, "ul", "ads-admin-page__slots", null, null);
                foreach (var unit in units)
                {
                    var key = UnitKey(unit);
                    OpenTagged(b, 380, "li", "ads-admin-page__slot", null, "admob-unit-" + key);
                    // Keyed by the unit object, so units keep their rows when the list changes.
                    b.SetKey(unit);

                    OpenTagged(b, 390, "div", "ads-admin-page__slot-head", null, null);
                    AddText(b, 400, "code", "ads-admin-page__slot-key", null, null, unit.Placement);
                    // A unit id that is blank or only whitespace shows the unset badge.
                    if (string.IsNullOrWhiteSpace(unit.UnitId))
                    {
                        AddText(b, 410, "span", "ads-admin-page__slot-badge ads-admin-page__slot-badge--unset", null, "admob-unset-" + key, Localized("AdMob_NotConfigured"));
                    }
                    else
                    {
                        AddText(b, 420, "span", "ads-admin-page__slot-badge ads-admin-page__slot-badge--set", null, "admob-set-" + key, Localized("AdMob_Configured"));
                    }

                    b.CloseElement();

                    AddText(b, 430, "p", "ads-admin-page__slot-description", null, null, unit.Description);

                    AddField(
                        b,
                        440,
                        Localized("AdMob_UnitId_Label"),
                        (fb, s) => AddControl(
                            fb,
                            s,
                            "input",
                            "text",
                            "os-input ads-admin-page__slot-input",
                            unit.UnitId,
                            e => unit.UnitId = TextOf(e),
                            "admob-unitid-" + key,
                            ("spellcheck", "false")),
                        Localized("AdMob_UnitId_Hint"));

                    AddToggle(b, 490, unit.Enabled, value => unit.Enabled = value, "admob-enabled-" + key, Localized("AdMob_Enabled_Label"), Localized("AdMob_Enabled_Hint"));

                    OpenTagged(b, 520, "div", ActionRowClass, null, null);
                    // The lambda captures this pass's unit. The button is disabled while that unit
                    // is Busy.
                    AddButton(
                        b,
                        530,
                        "button",
                        "os-btn os-btn-primary",
                        unit.Busy,
                        OnClick(() => SaveUnitAsync(unit)),
                        "admob-save-" + key,
                        unit.Busy ? Localized("AdMob_Saving") : Localized("AdMob_Save"));
                    AddStatus(b, 540, unit.Status, "admob-status-" + key);
                    b.CloseElement();
                    b.CloseElement();
                }

                b.CloseElement();
                b.CloseElement();
            }
        }

        b.CloseElement();
    }

    /// <summary>
    /// Edits one row for each seller entry in _sellers. Each row saves or deletes alone through
    /// SaveSellerAsync and DeleteSellerAsync, and its Busy and Status sit on the row. The add
    /// button runs AddSellerDraft.
    /// </summary>
    private void BuildAdsTxtSection(RenderTreeBuilder b)
    {
        OpenCard(b, "adstxt", Localized("Section_AdsTxt"), Localized("Section_AdsTxt_Lede"), "ads-txt-section");

        AddText(b, 20, "p", NoteClass, "note", null, Localized("AdsTxt_IndependenceNote"));
        // Uses the revenue note class with the note role, instead of the alert used for warnings
        // elsewhere.
        AddText(b, 30, "p", RevenueNoteClass, "note", null, Localized("AdsTxt_RemovalWarning"));

        if (_sellersLoading)
        {
            AddText(b, 40, "p", StatusClass, "status", null, Localized("AdsTxt_Loading"));
        }
        else if (_sellersLoadFailed)
        {
            AddText(b, 50, "p", ErrorStatusClass, "alert", "ads-txt-load-error", Localized("AdsTxt_LoadFailed"));
        }
        else
        {
            OpenTagged(b, 60, "ul", "ads-admin-page__sellers", null, null);
            foreach (var row in _sellers)
            {
                var key = RowKey(row);
                OpenTagged(b, 70, "li", "ads-admin-page__seller", null, "ads-txt-seller-" + key);
                // Keyed by the row object, so an edited row keeps its inputs when rows are added
                // or removed.
                b.SetKey(row);

                OpenTagged(b, 80, "div", "ads-admin-page__seller-grid", null, null);
                AddField(
                    b,
                    90,
                    Localized("AdsTxt_Network_Label"),
                    (fb, s) =>
                    {
                        // A row with Id 0 gets an editable network input. Any other Id shows the
                        // network as read-only code.
                        if (row.Id == 0)
                        {
                            AddControl(fb, s, "input", "text", "os-input", row.Network, e => row.Network = TextOf(e), "ads-txt-network-" + key);
                        }
                        else
                        {
                            // Uses s + 20 instead of s, so the code element and the input never
                            // share sequence numbers. With s = 102 the code takes 122 to 127,
                            // below the hint at 130.
                            AddText(fb, s + 20, "code", "ads-admin-page__seller-key", null, null, row.Network);
                        }
                    },
                    Localized("AdsTxt_Network_Hint"));
                AddField(
                    b,
                    140,
                    Localized("AdsTxt_DisplayName_Label"),
                    (fb, s) => AddControl(fb, s, "input", "text", "os-input", row.DisplayName, e => row.DisplayName = TextOf(e), "ads-txt-displayname-" + key),
                    null);
                b.CloseElement();

                // The toggle sits at 190, after the seller grid's second field, which ends at 186.
                AddToggle(b, 190, row.Enabled, value => row.Enabled = value, "ads-txt-enabled-" + key, Localized("AdsTxt_Enabled_Label"), Localized("AdsTxt_Enabled_Hint"));
                // The second toggle follows at 220, because the first uses 190 to 216.
                AddToggle(b, 220, row.IncludeInAppAdsTxt, value => row.IncludeInAppAdsTxt = value, "ads-txt-appads-" + key, Localized("AdsTxt_AppAds_Label"), Localized("AdsTxt_AppAds_Hint"));

                AddField(
                    b,
                    250,
                    Localized("AdsTxt_Records_Label"),
                    (fb, s) => AddControl(
                        fb,
                        s,
                        "textarea",
                        null,
                        "os-input ads-admin-page__records",
                        row.Records,
                        e => row.Records = TextOf(e),
                        "ads-txt-records-" + key,
                        ("rows", "6"),
                        ("spellcheck", "false")),
                    Localized("AdsTxt_Records_Hint"));

                // Notes are read-only here and render only when they are not blank.
                if (!string.IsNullOrWhiteSpace(row.Notes))
                {
                    AddText(b, 300, "p", "ads-admin-page__seller-notes", null, null, row.Notes);
                }

                OpenTagged(b, 310, "div", ActionRowClass, null, null);
                AddButton(
                    b,
                    320,
                    "button",
                    "os-btn os-btn-primary",
                    row.Busy,
                    OnClick(() => SaveSellerAsync(row)),
                    "ads-txt-save-" + key,
                    row.Busy ? Localized("AdsTxt_Saving") : Localized("AdsTxt_Save"));
                // Save and delete both take row.Busy, so both are disabled whenever that flag is
                // true.
                AddButton(b, 330, "button", "os-btn os-btn-ghost", row.Busy, OnClick(() => DeleteSellerAsync(row)), "ads-txt-delete-" + key, Localized("AdsTxt_Delete"));
                AddStatus(b, 340, row.Status, "ads-txt-status-" + key);
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();

            // An empty seller list shows this message with the error class and the alert role,
            // unlike the plain status used for empty AdSense and Monetag lists.
            if (_sellers.Count == 0)
            {
                AddText(b, 350, "p", ErrorStatusClass, "alert", "ads-txt-empty", Localized("AdsTxt_Empty"));
            }

            OpenTagged(b, 360, "div", ActionRowClass, null, null);
            // Disabled is null, so the add button never gets a disabled attribute. AddSellerDraft
            // is synchronous and uses the Action overload of OnClick.
            AddButton(b, 370, "button", "os-btn os-btn-outline", null, OnClick(AddSellerDraft), "ads-txt-add", Localized("AdsTxt_Add"));
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// After the load guard, shows collision and AdSense policy warnings when _collisions or
    /// _policyRisks are not empty. It then renders a keyed editor for each zone in _zones, with
    /// select lists for format and kind. Each zone saves or deletes through SaveZoneAsync and
    /// DeleteZoneAsync, and the add button runs AddZoneDraft.
    /// </summary>
    private void BuildMonetagSection(RenderTreeBuilder b)
    {
        OpenCard(b, "monetag", Localized("Section_Monetag"), Localized("Section_Monetag_Lede"), "monetag-section");

        // The master switch note renders before the load guard, so it shows in every state.
        AddText(b, 20, "p", NoteClass, "note", null, Localized("Monetag_MasterSwitchNote"));

        if (_zonesLoading)
        {
            AddText(b, 30, "p", StatusClass, "status", null, Localized("Monetag_Loading"));
        }
        else if (_zonesLoadFailed)
        {
            AddText(b, 40, "p", ErrorStatusClass, "alert", "monetag-load-error", Localized("Monetag_LoadFailed"));
        }
        else
        {
            if (_collisions.Count > 0)
            {
                OpenTagged(b, 50, "div", "ads-admin-page__warning ads-admin-page__warning--collision", "alert", "monetag-collision-warning");
                AddText(b, 60, "strong", null, null, null, Localized("Monetag_Collision_Title"));
                OpenTagged(b, 70, "ul", null, null, null);
                foreach (var collision in _collisions)
                {
                    // The item text receives the collision's format, how many zones share it, and
                    // their DescribeZone texts joined by commas. For example: format F, count 2,
                    // and "a, b".
                    AddText(
                        b,
                        80,
                        "li",
                        null,
                        null,
                        "monetag-collision-" + collision.Format.ToLowerInvariant(),
                        L["Monetag_Collision_Item", collision.Format, collision.Zones.Count, string.Join(", ", collision.Zones.Select(z => DescribeZone(z)))]);
                }

                b.CloseElement();
                AddText(b, 90, "small", null, null, null, Localized("Monetag_Collision_Hint"));
                b.CloseElement();
            }

            if (_policyRisks.Count > 0)
            {
                OpenTagged(b, 100, "div", "ads-admin-page__warning ads-admin-page__warning--policy", "alert", "monetag-adsense-warning");
                AddText(b, 110, "strong", null, null, null, Localized("Monetag_AdSensePolicy_Title"));
                AddText(b, 120, "p", null, null, null, Localized("Monetag_AdSensePolicy_Body"));
                // The zone list is formatted by the localizer's argument indexer, with the
                // DescribeZone texts joined by commas as the only argument.
                AddText(
                    b,
                    130,
                    "p",
                    "ads-admin-page__warning-zones",
                    null,
                    null,
                    L["Monetag_AdSensePolicy_Zones", string.Join(", ", _policyRisks.Select(z => DescribeZone(z)))]);
                b.CloseElement();
            }

            OpenTagged(b, 140, "ul", "ads-admin-page__zones", null, null);
            foreach (var zone in _zones)
            {
                var key = ZoneKey(zone);
                OpenTagged(b, 150, "li", "ads-admin-page__zone", null, "monetag-zone-" + key);
                // Keyed by the zone object, so each editor stays with its zone when the list
                // changes.
                b.SetKey(zone);

                OpenTagged(b, 160, "div", "ads-admin-page__zone-grid", null, null);
                AddField(
                    b,
                    170,
                    Localized("Monetag_ZoneId_Label"),
                    (fb, s) =>
                    {
                        // Zones with Id 0 get an editable ZoneId, and saved ones show it
                        // read-only. The code element takes s + 20, so with s = 182 it uses 202 to
                        // 207, below the hint at 210.
                        if (zone.Id == 0)
                        {
                            AddControl(fb, s, "input", "text", "os-input", zone.ZoneId, e => zone.ZoneId = TextOf(e), "monetag-zoneid-" + key);
                        }
                        else
                        {
                            AddText(fb, s + 20, "code", "ads-admin-page__zone-key", null, null, zone.ZoneId);
                        }
                    },
                    Localized("Monetag_ZoneId_Hint"));
                AddField(
                    b,
                    220,
                    Localized("Monetag_TagName_Label"),
                    (fb, s) => AddControl(fb, s, "input", "text", "os-input", zone.TagName, e => zone.TagName = TextOf(e), "monetag-tagname-" + key),
                    Localized("Monetag_TagName_Hint"));
                AddField(
                    b,
                    270,
                    Localized("Monetag_Format_Label"),
                    (fb, s) => AddSelect(fb, s, zone.Format, value => zone.Format = value, "monetag-format-" + key, MonetagFormats, id => FormatLabel(id)),
                    null);
                AddField(
                    b,
                    320,
                    Localized("Monetag_Kind_Label"),
                    (fb, s) => AddSelect(fb, s, zone.Kind, value => zone.Kind = value, "monetag-kind-" + key, MonetagKinds, kind => KindLabel(kind)),
                    Localized("Monetag_Kind_Hint"));
                b.CloseElement();

                AddField(
                    b,
                    370,
                    Localized("Monetag_Description_Label"),
                    (fb, s) => AddControl(
                        fb,
                        s,
                        "textarea",
                        null,
                        "os-input ads-admin-page__zone-description",
                        zone.Description,
                        e => zone.Description = TextOf(e),
                        "monetag-description-" + key,
                        ("rows", "3")),
                    null);

                // ToggleZone receives the new value instead of Enabled being assigned directly.
                // The hint text switches when IsDirectLink(zone) is true.
                AddToggle(
                    b,
                    420,
                    zone.Enabled,
                    value => ToggleZone(zone, value),
                    "monetag-enabled-" + key,
                    Localized("Monetag_Enabled_Label"),
                    IsDirectLink(zone) ? Localized("Monetag_Enabled_Hint_DirectLink") : Localized("Monetag_Enabled_Hint"));

                AddField(
                    b,
                    450,
                    Localized("Monetag_Snippet_Label"),
                    (fb, s) => AddControl(
                        fb,
                        s,
                        "textarea",
                        null,
                        SnippetClass,
                        zone.Snippet,
                        e => zone.Snippet = TextOf(e),
                        "monetag-snippet-" + key,
                        ("rows", "5"),
                        ("spellcheck", "false")),
                    Localized("Monetag_Snippet_Hint"));

                OpenTagged(b, 500, "div", ActionRowClass, null, null);
                AddButton(
                    b,
                    510,
                    "button",
                    "os-btn os-btn-primary",
                    zone.Busy,
                    OnClick(() => SaveZoneAsync(zone)),
                    "monetag-save-" + key,
                    zone.Busy ? Localized("Monetag_Saving") : Localized("Monetag_Save"));
                // Save and delete both take zone.Busy, so both are disabled while it is true.
                AddButton(b, 520, "button", "os-btn os-btn-ghost", zone.Busy, OnClick(() => DeleteZoneAsync(zone)), "monetag-delete-" + key, Localized("Monetag_Delete"));
                AddStatus(b, 530, zone.Status, "monetag-status-" + key);
                b.CloseElement();
                b.CloseElement();
            }

            b.CloseElement();

            // The empty line renders after the still empty list and before the add button.
            if (_zones.Count == 0)
            {
                AddText(b, 540, "p", StatusClass, "status", "monetag-empty", Localized("Monetag_Empty"));
            }

            OpenTagged(b, 550, "div", ActionRowClass, null, null);
            // No disabled value is passed, so adding a zone stays available while zones save.
            AddButton(b, 560, "button", "os-btn os-btn-outline", null, OnClick(AddZoneDraft), "monetag-add", Localized("Monetag_Add"));
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Shorthand for plain keys. Text with arguments goes through L with arguments or through
    /// string.Format instead.
    /// </summary>
    private string Localized(string key) => L[key];

    /// <summary>
    /// Null counts as unchecked. Any other value is cast to bool, so a change event carrying a
    /// value that is not a bool would throw InvalidCastException.
    /// </summary>
    private static bool IsChecked(ChangeEventArgs e) => (bool)(e.Value ?? false);

    /// <summary>
    /// A null value becomes the empty string, and any other value uses ToString.
    /// </summary>
    private static string TextOf(ChangeEventArgs e) => e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Binding with this as the receiver makes the component re-render after the handler runs,
    /// including after an awaited Task completes.
    /// </summary>
    private EventCallback<MouseEventArgs> OnClick(Func<Task> handler) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Overload for synchronous handlers, such as AddSellerDraft and AddZoneDraft.
    /// </summary>
    private EventCallback<MouseEventArgs> OnClick(Action handler) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// Uses sequence numbers seq to seq+7, so callers space bases at least 8 apart; they use 10.
    /// Title and lede arrive as keys and are localized here, while the chip arrives as finished
    /// text.
    /// </summary>
    private void AddCollapsible(
        RenderTreeBuilder b,
        int seq,
        string sectionId,
        string titleKey,
        string ledeKey,
        string chip,
        CollapsibleChipTone tone,
        bool defaultOpen,
        RenderFragment content)
    {
        b.OpenComponent<CollapsibleSection>(seq);
        b.AddComponentParameter(seq + 1, "SectionId", sectionId);
        b.AddComponentParameter(seq + 2, "Title", Localized(titleKey));
        b.AddComponentParameter(seq + 3, "Lede", Localized(ledeKey));
        b.AddComponentParameter(seq + 4, "StatusChip", chip);
        b.AddComponentParameter(seq + 5, "ChipTone", tone);
        b.AddComponentParameter(seq + 6, "DefaultOpen", defaultOpen);
        // The content fragment is passed as ChildContent, which is why each section builder starts
        // its numbers again at 0.
        b.AddAttribute(seq + 7, "ChildContent", content);
        b.CloseComponent();
    }

    /// <summary>
    /// Opens the card section of a collapsible block and renders its heading;
    /// the caller closes the section.
    /// </summary>
    private static void OpenCard(RenderTreeBuilder b, string sectionKey, string title, string lede, string? testId)
    {
        // Uses the fixed numbers 0 to 17, with the lede through AddText at 12 to 17, so section
        // bodies start at 20.
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "ads-admin-page__section os-card");
        // The same id that the h2 gets below. For example, key "adsense" gives
        // "ads-section-adsense", and the radiogroups in the Web and Audio sections point at it as
        // well.
        b.AddAttribute(2, "aria-labelledby", "ads-section-" + sectionKey);
        // Without a test id the attribute is skipped, but number 3 stays reserved so the other
        // frames keep their numbers.
        if (testId is not null)
        {
            b.AddAttribute(3, "data-testid", testId);
        }

        b.AddAttribute(4, CssScope);
        OpenTagged(b, 5, "header", "ads-admin-page__section-head ads-admin-page__section-head--in-collapsible", null, null);
        b.OpenElement(8, "h2");
        b.AddAttribute(9, "id", "ads-section-" + sectionKey);
        b.AddAttribute(10, CssScope);
        b.AddContent(11, title);
        b.CloseElement();
        AddText(b, 12, "p", LedeClass, null, null, lede);
        // Closes only the header. The section element stays open for the caller.
        b.CloseElement();
    }

    /// <summary>
    /// Opens an element and leaves it open for the caller to close. Numbers seq+1 to seq+3 belong
    /// to class, role and test id and are skipped when the value is null. seq+4 is the scope
    /// attribute, so callers count seq to seq+4 as taken.
    /// </summary>
    private static void OpenTagged(RenderTreeBuilder b, int seq, string element, string? cssClass, string? role, string? testId)
    {
        b.OpenElement(seq, element);
        if (cssClass is not null)
        {
            b.AddAttribute(seq + 1, "class", cssClass);
        }

        if (role is not null)
        {
            b.AddAttribute(seq + 2, "role", role);
        }

        if (testId is not null)
        {
            b.AddAttribute(seq + 3, "data-testid", testId);
        }

        b.AddAttribute(seq + 4, CssScope);
    }

    /// <summary>
    /// A self-contained element using seq to seq+5. OpenTagged takes seq to seq+4 and the text goes
    /// at seq+5, so base 30 uses 30 to 35.
    /// </summary>
    private static void AddText(RenderTreeBuilder b, int seq, string element, string? cssClass, string? role, string? testId, string? text)
    {
        OpenTagged(b, seq, element, cssClass, role, testId);
        b.AddContent(seq + 5, text);
        b.CloseElement();
    }

    /// <summary>
    /// Uses seq to seq+3. The scope is passed in, and the stats header passes "col".
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder b, int seq, string scope, string text)
    {
        b.OpenElement(seq, "th");
        b.AddAttribute(seq + 1, "scope", scope);
        b.AddAttribute(seq + 2, CssScope);
        b.AddContent(seq + 3, text);
        b.CloseElement();
    }

    /// <summary>
    /// Renders nothing for a null or empty status, so no element or test id is left behind. A
    /// non-empty status is a span with the status role, using seq to seq+5.
    /// </summary>
    private static void AddStatus(RenderTreeBuilder b, int seq, string? status, string testId)
    {
        if (!string.IsNullOrEmpty(status))
        {
            AddText(b, seq, "span", "ads-admin-page__save-status", "status", testId, status);
        }
    }

    /// <summary>
    /// Uses seq to seq+7. A null disabled adds no disabled attribute, while a bool value is passed
    /// through. A null onClick leaves the button without a handler, and the form submit button
    /// relies on that.
    /// </summary>
    private static void AddButton(
        RenderTreeBuilder b,
        int seq,
        string type,
        string cssClass,
        bool? disabled,
        EventCallback<MouseEventArgs>? onClick,
        string testId,
        string text)
    {
        b.OpenElement(seq, "button");
        b.AddAttribute(seq + 1, "type", type);
        b.AddAttribute(seq + 2, "class", cssClass);
        if (disabled.HasValue)
        {
            b.AddAttribute(seq + 3, "disabled", disabled.Value);
        }

        if (onClick.HasValue)
        {
            b.AddAttribute(seq + 4, "onclick", onClick.Value);
        }

        b.AddAttribute(seq + 5, "data-testid", testId);
        b.AddAttribute(seq + 6, CssScope);
        b.AddContent(seq + 7, text);
        b.CloseElement();
    }

    /// <summary>
    /// A label wrapping a checkbox, a bold label and a small hint, so clicking the text toggles the
    /// box. Uses seq to seq+26: the strong text takes seq+14 to seq+19 and the hint seq+21 to
    /// seq+26. That is why callers space toggles 30 apart. The checked attribute is set from
    /// isChecked on every render.
    /// </summary>
    private void AddToggle(RenderTreeBuilder b, int seq, bool isChecked, Action<bool> changed, string testId, string label, string hint)
    {
        OpenTagged(b, seq, "label", "ads-admin-page__toggle", null, null);
        b.OpenElement(seq + 5, "input");
        b.AddAttribute(seq + 6, "type", "checkbox");
        b.AddAttribute(seq + 7, "checked", isChecked);
        // IsChecked turns the event value into a bool before the delegate sees it.
        b.AddAttribute(seq + 8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => changed(IsChecked(e))));
        b.AddAttribute(seq + 9, "data-testid", testId);
        b.AddAttribute(seq + 10, CssScope);
        b.CloseElement();
        // Literal spaces keep the inline pieces apart in the rendered text.
        b.AddMarkupContent(seq + 11, " ");
        b.OpenElement(seq + 12, "span");
        b.AddAttribute(seq + 13, CssScope);
        AddText(b, seq + 14, "strong", null, null, null, label);
        b.AddMarkupContent(seq + 20, " ");
        AddText(b, seq + 21, "small", null, null, null, hint);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Renders a labelled field; <paramref name="control"/> receives the first
    /// free sequence number for the control it renders.
    /// </summary>
    private static void AddField(RenderTreeBuilder b, int seq, string label, Action<RenderTreeBuilder, int> control, string? hint)
    {
        // Uses seq to seq+46. The label span takes seq+5 to seq+10 and a space seq+11. The control
        // starts at seq+12, and the hint's space is at seq+40 with its text at seq+41 to seq+46.
        // AddControl at seq+12 ends at seq+27, below the hint.
        OpenTagged(b, seq, "label", "ads-admin-page__field", null, null);
        AddText(b, seq + 5, "span", null, null, null, label);
        b.AddMarkupContent(seq + 11, " ");
        control(b, seq + 12);
        // A null hint leaves out both the space and the small element.
        if (hint is not null)
        {
            b.AddMarkupContent(seq + 40, " ");
            AddText(b, seq + 41, "small", null, null, null, hint);
        }

        b.CloseElement();
    }

    /// <summary>
    /// Builds an input or textarea whose value is set from the model on each render. Its onchange
    /// hands the raw event to changed, so edits reach the model when the browser fires change, not
    /// on each keystroke. Uses seq to seq+15, and extra attributes take seq+3 upward, so up to nine
    /// fit before the value at seq+12.
    /// </summary>
    private void AddControl(
        RenderTreeBuilder b,
        int seq,
        string element,
        string? type,
        string cssClass,
        object? value,
        Action<ChangeEventArgs> changed,
        string testId,
        params (string Name, object Value)[] attributes)
    {
        b.OpenElement(seq, element);
        if (type is not null)
        {
            b.AddAttribute(seq + 1, "type", type);
        }

        b.AddAttribute(seq + 2, "class", cssClass);
        for (var i = 0; i < attributes.Length; i++)
        {
            // The attributes are numbered in order. For example, min and max land at seq+3 and
            // seq+4.
            b.AddAttribute(seq + 3 + i, attributes[i].Name, attributes[i].Value);
        }

        b.AddAttribute(seq + 12, "value", value);
        b.AddAttribute(seq + 13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, changed));
        b.AddAttribute(seq + 14, "data-testid", testId);
        b.AddAttribute(seq + 15, CssScope);
        b.CloseElement();
    }

    /// <summary>
    /// Uses seq to seq+10, and every option reuses seq+6 to seq+10. The current value is set on the
    /// select and also marks the matching option as selected, compared by ordinal string equality.
    /// Changes reach changed as text through TextOf.
    /// </summary>
    private void AddSelect(
        RenderTreeBuilder b,
        int seq,
        string value,
        Action<string> changed,
        string testId,
        IEnumerable<string> options,
        Func<string, string> label)
    {
        b.OpenElement(seq, "select");
        b.AddAttribute(seq + 1, "class", "os-input");
        b.AddAttribute(seq + 2, "value", value);
        b.AddAttribute(seq + 3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => changed(TextOf(e))));
        b.AddAttribute(seq + 4, "data-testid", testId);
        b.AddAttribute(seq + 5, CssScope);
        foreach (var option in options)
        {
            b.OpenElement(seq + 6, "option");
            b.AddAttribute(seq + 7, "value", option);
            b.AddAttribute(seq + 8, "selected", value == option);
            b.AddAttribute(seq + 9, CssScope);
            b.AddContent(seq + 10, label(option));
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// One radio in the named group, wrapped with its label in a list item. Uses seq to seq+28 when
    /// withMeta is true, with the meta text at seq+23 to seq+28. The change handler calls select
    /// and ignores the event value, because a radio raises change only when it becomes selected.
    /// </summary>
    private void AddChoice(
        RenderTreeBuilder b,
        int seq,
        string group,
        string value,
        bool isChecked,
        Action select,
        string testId,
        string label,
        bool withMeta,
        string? meta)
    {
        OpenTagged(b, seq, "li", "ads-admin-page__choice", null, null);
        b.OpenElement(seq + 5, "label");
        b.AddAttribute(seq + 6, CssScope);
        b.OpenElement(seq + 7, "input");
        b.AddAttribute(seq + 8, "type", "radio");
        b.AddAttribute(seq + 9, "name", group);
        b.AddAttribute(seq + 10, "value", value);
        b.AddAttribute(seq + 11, "checked", isChecked);
        b.AddAttribute(seq + 12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, select));
        b.AddAttribute(seq + 13, "data-testid", testId);
        b.AddAttribute(seq + 14, CssScope);
        b.CloseElement();
        b.AddMarkupContent(seq + 15, " ");
        AddText(b, seq + 16, "span", "ads-admin-page__choice-label", null, null, label);
        // When withMeta is false the meta span is skipped, even if meta is given. When it is true,
        // the span renders even if meta is null.
        if (withMeta)
        {
            b.AddMarkupContent(seq + 22, " ");
            AddText(b, seq + 23, "span", "ads-admin-page__choice-meta", null, null, meta);
        }

        b.CloseElement();
        b.CloseElement();
    }
}
