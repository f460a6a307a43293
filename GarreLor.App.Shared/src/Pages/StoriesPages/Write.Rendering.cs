/*
 * Builds the writing page's render tree by hand, without markup templates. Visitors who are not
 * signed in see only a sign-in gate. Signed-in users get a phone notice and an editor area whose
 * content depends on the route id, on load failure and on whether the draft has arrived. Once a
 * draft is present, the header, banners, serial controls and tab strip come first, and the tab
 * state then picks a panel from BuildWritePanel, BuildPreviewPanel and BuildDetailsPanel. The
 * helpers share the scope attribute and text lookup passed in. Every control hands its event to a
 * component handler, which changes fields such as _draft, _saveState or _serialConfirm so the next
 * render shows the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Assistant;
using GarreLor.App.Shared.Components.Help;
using GarreLor.App.Shared.Pages.StoriesPages.Components;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Story writing surface — route <c>/write</c> (new draft), <c>/write/{id}</c>
/// (existing draft) or <c>/write/{id}/{section}</c>.
///
/// Three tabs (Write / Details / Preview) share a single component so route
/// params and the restore banner stay in one place instead of being
/// duplicated across three tab components. The body then branches on the
/// active tab.
/// </summary>
public partial class Write : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Emits the whole page on every render. Sequence numbers are constants tied to each element's
    /// position so the diff can match frames between renders. They must stay unique across this
    /// method and the three panel helpers, which use 349–837 while the proposal uses 838 onward.
    /// Renumbering one element without the others can make the renderer pair unrelated frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Added as a bare attribute on each element so the scoped styles match. The same attribute
        // name is written into the literal markup strings further down, so both kinds of output
        // carry it and must change together.
        const string Scope = "b-4dwjbt9agy";
        // Turns L[key] into a plain string through the implicit conversion. The same delegate is
        // passed to the panel helpers so all text comes from one lookup.
        string Text(string key) => L[key];

        // Requests the stylesheet set for this surface before any page content. It is emitted for
        // both the signed-out gate and the editor.
        builder.OpenComponent<PageStylesheets>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.WriteSurface);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");

        // PageTitle takes its text as a child RenderFragment rather than a string, so the title
        // content is written through a nested builder call with its own sequence number.
        builder.OpenComponent<PageTitle>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, Text("Write_PageTitle"))));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        // The root wrapper stays open across both branches and is closed only at the very end of
        // the method. Every element opened inside must be closed in matching order.
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "write-page");
        builder.AddAttribute(9, Scope);
        // The signed-out branch renders only the title, subtitle and LoginPrompt. No draft state
        // is read here, so nothing below runs until AuthState reports a login.
        if (!AuthState.IsLoggedIn)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "write-page__auth-gate");
            builder.AddAttribute(12, Scope);
            builder.OpenElement(13, "h1");
            builder.AddAttribute(14, "class", "write-page__auth-title");
            builder.AddAttribute(15, Scope);
            builder.AddContent(16, Text("Write_Title"));
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n            ");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "write-page__auth-subtitle");
            builder.AddAttribute(20, Scope);
            builder.AddContent(21, Text("Write_AuthSubtitle"));
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n            ");
            builder.OpenComponent<LoginPrompt>(23);
            // LoginPrompt receives only its message text. Any sign-in action is inside that
            // component.
            builder.AddComponentParameter(24, "Message", Text("Write_AuthMessage"));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Writing sessions need a real editor; phones get a notice instead.
            builder.OpenElement(25, "div");
            // role="status" lets assistive tools announce the notice without interrupting. The
            // notice is emitted for every signed-in render, next to the editor and not instead of
            // it; nothing here checks the device.
            builder.AddAttribute(26, "class", "write-page__phone-only");
            builder.AddAttribute(27, "role", "status");
            builder.AddAttribute(28, "data-testid", "write-phone-only");
            builder.AddAttribute(29, Scope);
            builder.OpenElement(30, "h2");
            builder.AddAttribute(31, "class", "write-page__phone-title");
            builder.AddAttribute(32, Scope);
            builder.AddContent(33, Text("Write_PhoneTitle"));
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n            ");
            builder.OpenElement(35, "p");
            builder.AddAttribute(36, "class", "write-page__phone-message");
            builder.AddAttribute(37, Scope);
            builder.AddContent(38, Text("Write_PhoneOnlyMessage"));
            builder.CloseElement();
            builder.CloseElement();

            // The editor container holds one of four mutually exclusive states, checked in this
            // order: no id, load failed, draft not yet loaded, draft ready.
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "write-page__editor");
            builder.AddAttribute(41, Scope);
            // With no route id there is no draft to show, so only a static placeholder paragraph
            // is written.
            if (Id == null)
            {
                builder.AddMarkupContent(42, "<p class=\"write-page__chapters-empty\" b-4dwjbt9agy>…</p>");
            }
            else if (_draftLoadFailed)
            {
                // The failure check comes before the _draft null check, so a failed load shows
                // this alert with its two actions rather than the waiting placeholder. It reuses
                // the auth-gate styling classes.
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "write-page__auth-gate");
                builder.AddAttribute(45, "role", "alert");
                builder.AddAttribute(46, "data-testid", "write-load-failed");
                builder.AddAttribute(47, Scope);
                builder.OpenElement(48, "h1");
                builder.AddAttribute(49, "class", "write-page__auth-title");
                builder.AddAttribute(50, Scope);
                builder.AddContent(51, Text("Write_LoadFailedTitle"));
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n                    ");
                builder.OpenElement(53, "p");
                builder.AddAttribute(54, "class", "write-page__auth-subtitle");
                builder.AddAttribute(55, Scope);
                builder.AddContent(56, Text("Write_LoadFailedMessage"));
                builder.CloseElement();
                builder.AddMarkupContent(57, "\r\n                    ");
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "write-page__load-failed-actions");
                builder.AddAttribute(60, Scope);
                builder.OpenElement(61, "button");
                builder.AddAttribute(62, "class", "os-btn os-btn-primary os-btn-sm");
                builder.AddAttribute(63, "type", "button");
                builder.AddAttribute(64, "data-testid", "write-load-failed-retry");
                // Retry hands control back to RetryLoadAsync. Whatever that method does with
                // _draftLoadFailed decides whether the next render leaves this branch.
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryLoadAsync));
                builder.AddAttribute(66, Scope);
                builder.AddContent(67, Text("Write_LoadFailedRetry"));
                builder.CloseElement();
                builder.AddMarkupContent(68, "\r\n                        ");
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "data-testid", "write-load-failed-back");
                // The same BackToList handler is wired to the header's back button, so both exits
                // behave identically.
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToList));
                builder.AddAttribute(74, Scope);
                builder.AddContent(75, Text("Write_BackToList"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_draft == null)
            {
                // Reached when an id exists and loading has not failed but _draft is still null,
                // so the same placeholder markup as the no-id case is shown.
                builder.AddMarkupContent(76, "<p class=\"write-page__chapters-empty\" b-4dwjbt9agy>…</p>");
            }
            else
            {
                // The draft-ready branch starts here. Everything below, including the panel
                // helpers, may dereference _draft because this else is reached only when it is
                // non-null.
                builder.OpenElement(77, "header");
                builder.AddAttribute(78, "class", "write-page__header");
                builder.AddAttribute(79, Scope);
                builder.OpenElement(80, "button");
                builder.AddAttribute(81, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(82, "type", "button");
                builder.AddAttribute(83, "data-testid", "write-back-to-list");
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToList));
                builder.AddAttribute(85, Scope);
                builder.AddContent(86, Text("Write_BackToList"));
                builder.CloseElement();
                builder.AddMarkupContent(87, "\r\n                    ");
                builder.OpenElement(88, "span");
                builder.AddAttribute(89, "class", "write-page__char-count");
                // aria-live="polite" makes changes to the save-state text announced after the user
                // pauses, which suits a label that changes on every autosave.
                builder.AddAttribute(90, "aria-live", "polite");
                builder.AddAttribute(91, "data-testid", "write-save-state");
                builder.AddAttribute(92, Scope);
                // SaveStateLabel is read on each render, so the label follows _saveState and
                // related fields without any explicit refresh here.
                builder.AddContent(93, SaveStateLabel);
                builder.CloseElement();
                builder.AddMarkupContent(94, "\r\n                    ");
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "write-page__button-row");
                builder.AddAttribute(97, Scope);
                // Save Now stays enabled after a failed autosave (manual retry path).
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "class", "os-btn os-btn-outline os-btn-sm");
                builder.AddAttribute(100, "type", "button");
                builder.AddAttribute(101, "data-testid", "write-save-now");
                builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNowAsync));
                // Disabled only while a save is in flight. In the Idle, Saved or failed states the
                // button stays clickable, and SaveNowAsync is reached again.
                builder.AddAttribute(103, "disabled", _saveState == SaveState.Saving);
                builder.AddAttribute(104, Scope);
                builder.AddContent(105, Text("Write_SaveNow"));
                builder.CloseElement();
                // A live serial publishes per chapter, so the whole-story Publish button is hidden.
                if (!IsLiveSerial)
                {
                    // Main publish button for a draft that is not a live serial. Its busy flag
                    // also disables the Publish button in the unpublished-version notice, so the
                    // two cannot start overlapping publish calls.
                    builder.OpenElement(106, "button");
                    builder.AddAttribute(107, "class", "os-btn os-btn-primary");
                    builder.AddAttribute(108, "type", "button");
                    builder.AddAttribute(109, "data-testid", "write-publish");
                    builder.AddAttribute(110, "disabled", _publishBusy);
                    // aria-busy is written as an explicit "true"/"false" string, unlike the
                    // chapter delete button, which omits the attribute when idle.
                    builder.AddAttribute(111, "aria-busy", _publishBusy ? "true" : "false");
                    builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToPublishAsync));
                    builder.AddAttribute(113, Scope);
                    // While _publishBusy is set, the button text switches to the saving label,
                    // which signals that publishing first waits on a save.
                    builder.AddContent(114, _publishBusy ? Text("Write_Saving") : Text("Write_Publish"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Shown while autosave is paused. role="alert" announces it at once, and its retry
                // button calls RetryAutosaveAsync. The banner leaves only when that handler clears
                // _autosavePaused.
                if (_autosavePaused)
                {
                    builder.OpenElement(115, "div");
                    builder.AddAttribute(116, "class", "write-page__restore-banner");
                    builder.AddAttribute(117, "role", "alert");
                    builder.AddAttribute(118, "data-testid", "write-autosave-paused");
                    builder.AddAttribute(119, Scope);
                    builder.OpenElement(120, "span");
                    builder.AddAttribute(121, Scope);
                    builder.AddContent(122, Text("Write_AutosavePaused"));
                    builder.CloseElement();
                    builder.AddMarkupContent(123, "\r\n                        ");
                    builder.OpenElement(124, "button");
                    builder.AddAttribute(125, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(126, "type", "button");
                    builder.AddAttribute(127, "data-testid", "write-autosave-retry");
                    builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAutosaveAsync));
                    builder.AddAttribute(129, Scope);
                    builder.AddContent(130, Text("Write_AutosaveRetry"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Serial control panel, rendered only on a live serial: badge, release
                // schedule and the turn-off action behind the confirm dialog.
                if (IsLiveSerial)
                {
                    // The three serial sections form an else-if chain. A live serial wins over an
                    // unpublished serial version, which in turn wins over the needs-connection
                    // note, so at most one of them renders.
                    builder.OpenElement(131, "section");
                    builder.AddAttribute(132, "class", "write-page__serial");
                    builder.AddAttribute(133, "data-testid", "write-serial-panel");
                    builder.AddAttribute(134, "aria-label", Text("Write_SerialPanelLabel"));
                    builder.AddAttribute(135, Scope);
                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "write-page__serial-head");
                    builder.AddAttribute(138, Scope);
                    builder.OpenElement(139, "span");
                    builder.AddAttribute(140, "class", "os-badge");
                    builder.AddAttribute(141, "data-testid", "write-serial-badge");
                    builder.AddAttribute(142, Scope);
                    builder.AddContent(143, Text("Write_SerialBadge"));
                    builder.CloseElement();
                    builder.AddMarkupContent(144, "\r\n                            ");
                    builder.OpenElement(145, "span");
                    builder.AddAttribute(146, "class", "write-page__serial-summary");
                    builder.AddAttribute(147, "data-testid", "write-serial-summary");
                    builder.AddAttribute(148, Scope);
                    // L's indexer gets the key plus two arguments, the released count and the
                    // total chapter count. With 2 released out of 5 chapters it receives 2 and 5.
                    builder.AddContent(149, L["Write_SerialReleasedCount", ReleasedChapterCount, _draft.Chapters.Count].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(150, "\r\n                            ");
                    // HelpHint sits inside the head row next to the badge and summary, keyed to
                    // the serial publishing help topic.
                    builder.OpenComponent<HelpHint>(151);
                    builder.AddComponentParameter(152, "HelpKey", "publishing-a-serial");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(153, "\r\n                        ");
                    builder.OpenElement(154, "p");
                    builder.AddAttribute(155, "class", "write-page__field-hint");
                    builder.AddAttribute(156, "data-testid", "write-serial-release-hint");
                    builder.AddAttribute(157, Scope);
                    builder.AddContent(158, Text("Write_SerialReleaseHint"));
                    builder.CloseElement();
                    // The next-step card appears only when a focus chapter id exists. The pattern
                    // copies that id into focusId so the component gets one stable value even if
                    // the property is recomputed. OnChanged reloads the narration overview that
                    // the chapter badges also read.
                    if (InstalmentNarrationFocusChapterId is { } focusId)
                    {
                        builder.OpenComponent<InstalmentNarrationNextStep>(159);
                        builder.AddComponentParameter(160, "StoryId", _draft.Id);
                        builder.AddComponentParameter(161, "ChapterId", focusId);
                        builder.AddComponentParameter(162, "Overview", _instalmentNarration);
                        builder.AddComponentParameter(163, "OnChanged", EventCallback.Factory.Create(this, RefreshInstalmentNarrationAsync));
                        builder.CloseComponent();
                    }
                    builder.OpenElement(164, "div");
                    builder.AddAttribute(165, "class", "write-page__serial-schedule");
                    builder.AddAttribute(166, Scope);
                    builder.OpenElement(167, "label");
                    builder.AddAttribute(168, "class", "os-label");
                    builder.AddAttribute(169, "for", "write-serial-next-date");
                    builder.AddAttribute(170, Scope);
                    builder.AddContent(171, Text("Write_SerialNextDateLabel"));
                    builder.CloseElement();
                    builder.AddMarkupContent(172, "\r\n                            ");
                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "write-page__serial-row");
                    builder.AddAttribute(175, Scope);
                    // The date picker, its Save and its Clear buttons are all disabled while
                    // _serialBusy is set, so the schedule cannot be edited while any serial call
                    // is running.
                    builder.OpenElement(176, "input");
                    builder.AddAttribute(177, "id", "write-serial-next-date");
                    builder.AddAttribute(178, "type", "date");
                    builder.AddAttribute(179, "class", "os-input write-page__serial-date");
                    builder.AddAttribute(180, "data-testid", "write-serial-next-date");
                    builder.AddAttribute(181, "disabled", _serialBusy);
                    // The "yyyy-MM-dd" invariant pattern is the format an HTML date input reads
                    // and writes. Using the invariant culture keeps the value parseable whatever
                    // the page culture is.
                    builder.AddAttribute(182, "value", BindConverter.FormatValue(_serialNextDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    // The binder parses the posted string with the same pattern and culture and
                    // writes the result to _serialNextDate. Picking a date only changes the field;
                    // nothing is sent until Save is clicked.
                    builder.AddAttribute(183, "onchange", EventCallback.Factory.CreateBinder(
                        this,
                        new Action<DateTime?>(value => _serialNextDate = value),
                        _serialNextDate,
                        "yyyy-MM-dd",
                        CultureInfo.InvariantCulture));
                    // Marks "value" as the attribute that onchange updates. The renderer then
                    // treats the DOM value as already current after a change instead of fighting
                    // the user's edit.
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(184, Scope);
                    builder.CloseElement();
                    builder.AddMarkupContent(185, "\r\n                                ");
                    builder.OpenElement(186, "button");
                    builder.AddAttribute(187, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(188, "type", "button");
                    builder.AddAttribute(189, "data-testid", "write-serial-save-date");
                    builder.AddAttribute(190, "disabled", _serialBusy);
                    // Saving and clearing are separate handlers. Clear does not simply save a null
                    // date through the picker, so removing the schedule is its own explicit
                    // action.
                    builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSerialDateAsync));
                    builder.AddAttribute(192, Scope);
                    builder.AddContent(193, Text("Write_SerialSaveDate"));
                    builder.CloseElement();
                    builder.AddMarkupContent(194, "\r\n                                ");
                    builder.OpenElement(195, "button");
                    builder.AddAttribute(196, "class", "os-btn os-btn-ghost os-btn-sm");
                    builder.AddAttribute(197, "type", "button");
                    builder.AddAttribute(198, "data-testid", "write-serial-clear-date");
                    builder.AddAttribute(199, "disabled", _serialBusy);
                    builder.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSerialDateAsync));
                    builder.AddAttribute(201, Scope);
                    builder.AddContent(202, Text("Write_SerialClearDate"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(203, "\r\n                            ");
                    builder.OpenElement(204, "span");
                    builder.AddAttribute(205, "class", "write-page__field-hint");
                    builder.AddAttribute(206, Scope);
                    builder.AddContent(207, Text("Write_SerialNextDateHint"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(208, "\r\n\r\n                        ");
                    builder.OpenElement(209, "div");
                    builder.AddAttribute(210, "class", "write-page__serial-row");
                    builder.AddAttribute(211, Scope);
                    builder.OpenElement(212, "button");
                    builder.AddAttribute(213, "class", "os-btn os-btn-outline os-btn-sm write-page__serial-stop");
                    builder.AddAttribute(214, "type", "button");
                    builder.AddAttribute(215, "data-testid", "write-serial-turn-off");
                    builder.AddAttribute(216, "disabled", _serialBusy);
                    // Turning off a serial concerns the whole story, so the confirm is opened with
                    // a null chapter id. The per-chapter release buttons pass their chapter id
                    // with the Release kind instead.
                    builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSerialConfirm(SerialConfirmKind.TurnOff, null)));
                    builder.AddAttribute(218, Scope);
                    builder.AddContent(219, Text("Write_TurnOffSerial"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    // One dialog serves every serial confirmation. Its visibility, title, message
                    // and confirm text all derive from _serialConfirm. It sits inside the
                    // live-serial branch, so it is absent whenever the draft is not a live serial,
                    // whatever _serialConfirm holds.
                    builder.OpenComponent<SerialConfirmDialog>(220);
                    builder.AddComponentParameter(221, "IsVisible", _serialConfirm != SerialConfirmKind.None);
                    builder.AddComponentParameter(222, "Title", SerialConfirmTitle);
                    builder.AddComponentParameter(223, "Message", SerialConfirmMessage);
                    builder.AddComponentParameter(224, "ConfirmText", SerialConfirmAction);
                    builder.AddComponentParameter(225, "CancelText", Text("Write_SerialCancel"));
                    // Only the turn-off action is styled as dangerous; releasing a chapter uses
                    // the normal style.
                    builder.AddComponentParameter(226, "IsDanger", _serialConfirm == SerialConfirmKind.TurnOff);
                    // The dialog receives _serialBusy so it can show progress while
                    // ConfirmSerialActionAsync runs. CancelSerialConfirm handles the cancel path.
                    builder.AddComponentParameter(227, "IsBusy", _serialBusy);
                    builder.AddComponentParameter(228, "TestId", "write-serial-confirm");
                    builder.AddComponentParameter(229, "OnConfirm", EventCallback.Factory.Create(this, ConfirmSerialActionAsync));
                    builder.AddComponentParameter(230, "OnCancel", EventCallback.Factory.Create(this, CancelSerialConfirm));
                    builder.CloseComponent();
                }
                else if (IsUnpublishedSerialVersion)
                {
                    // Shown when the story is a serial whose current version is unpublished. It
                    // offers the same GoToPublishAsync action as the header button and a plain
                    // link to the story list.
                    builder.OpenElement(231, "section");
                    builder.AddAttribute(232, "class", "write-page__serial write-page__serial-notice");
                    builder.AddAttribute(233, "data-testid", "write-serial-unpublished-version");
                    builder.AddAttribute(234, "role", "status");
                    builder.AddAttribute(235, "aria-label", Text("Write_SerialUnpublishedVersionLabel"));
                    builder.AddAttribute(236, Scope);
                    builder.OpenElement(237, "p");
                    builder.AddAttribute(238, "class", "write-page__serial-summary");
                    builder.AddAttribute(239, Scope);
                    builder.AddContent(240, Text("Write_SerialUnpublishedVersionMessage"));
                    builder.CloseElement();
                    builder.AddMarkupContent(241, "\r\n                        ");
                    builder.OpenElement(242, "div");
                    builder.AddAttribute(243, "class", "write-page__serial-row");
                    builder.AddAttribute(244, Scope);
                    builder.OpenElement(245, "button");
                    builder.AddAttribute(246, "type", "button");
                    builder.AddAttribute(247, "class", "os-btn os-btn-primary os-btn-sm");
                    builder.AddAttribute(248, "data-testid", "write-serial-unpublished-version-publish");
                    builder.AddAttribute(249, "disabled", _publishBusy);
                    builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToPublishAsync));
                    builder.AddAttribute(251, Scope);
                    builder.AddContent(252, Text("Write_SerialUnpublishedVersionPublish"));
                    builder.CloseElement();
                    builder.AddMarkupContent(253, "\r\n                            ");
                    builder.OpenElement(254, "a");
                    builder.AddAttribute(255, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(256, "href", "/my-stories");
                    builder.AddAttribute(257, "data-testid", "write-serial-unpublished-version-link");
                    builder.AddAttribute(258, Scope);
                    builder.AddContent(259, Text("Write_SerialUnpublishedVersionLink"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (ShowSerialNeedsConnectionNote)
                {
                    // Last fallback in the serial chain: a status note with no actions, rendered
                    // only when ShowSerialNeedsConnectionNote is true and neither earlier case
                    // applied.
                    builder.OpenElement(260, "section");
                    builder.AddAttribute(261, "class", "write-page__serial write-page__serial-notice");
                    builder.AddAttribute(262, "data-testid", "write-serial-needs-connection");
                    builder.AddAttribute(263, "role", "status");
                    builder.AddAttribute(264, Scope);
                    builder.OpenElement(265, "p");
                    builder.AddAttribute(266, "class", "write-page__serial-summary");
                    builder.AddAttribute(267, Scope);
                    builder.AddContent(268, Text("Write_SerialNeedsConnection"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Segmented [Write | Details | Preview] control. Write is the default;
                // switching tabs is navigation only.
                builder.OpenElement(269, "nav");
                builder.AddAttribute(270, "class", "write-page__tabs");
                builder.AddAttribute(271, "role", "tablist");
                builder.AddAttribute(272, "aria-label", Text("Write_Tab_Write"));
                builder.AddAttribute(273, Scope);
                builder.OpenElement(274, "button");
                // The Write tab is identified by a null section. IsActive(null) drives both the
                // active class and aria-selected, so the visual and accessible selection always
                // agree.
                builder.AddAttribute(275, "class", "write-page__tab " + (IsActive(null) ? "write-page__tab--active" : ""));
                builder.AddAttribute(276, "role", "tab");
                builder.AddAttribute(277, "aria-selected", IsActive(null) ? "true" : "false");
                builder.AddAttribute(278, "type", "button");
                builder.AddAttribute(279, "data-testid", "write-page-tab-write");
                // All three tabs are disabled together while _tabSwitching is set, so a second
                // switch cannot start before the first finishes.
                builder.AddAttribute(280, "disabled", _tabSwitching);
                // Each tab passes its section name to SwitchTabAsync, and the active tab is read
                // back through IsActive on the next render. Switching does not render a panel
                // directly.
                builder.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTabAsync(null)));
                builder.AddAttribute(282, Scope);
                builder.AddContent(283, Text("Write_Tab_Write"));
                builder.CloseElement();
                builder.AddMarkupContent(284, "\r\n                    ");
                builder.OpenElement(285, "button");
                builder.AddAttribute(286, "class", "write-page__tab " + (IsActive("details") ? "write-page__tab--active" : ""));
                builder.AddAttribute(287, "role", "tab");
                builder.AddAttribute(288, "aria-selected", IsActive("details") ? "true" : "false");
                builder.AddAttribute(289, "type", "button");
                builder.AddAttribute(290, "data-testid", "write-page-tab-details");
                builder.AddAttribute(291, "disabled", _tabSwitching);
                builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTabAsync("details")));
                builder.AddAttribute(293, Scope);
                builder.AddContent(294, Text("Write_Tab_Details"));
                builder.CloseElement();
                builder.AddMarkupContent(295, "\r\n                    ");
                builder.OpenElement(296, "button");
                builder.AddAttribute(297, "class", "write-page__tab " + (IsActive("preview") ? "write-page__tab--active" : ""));
                builder.AddAttribute(298, "role", "tab");
                builder.AddAttribute(299, "aria-selected", IsActive("preview") ? "true" : "false");
                builder.AddAttribute(300, "type", "button");
                builder.AddAttribute(301, "data-testid", "write-page-tab-preview");
                builder.AddAttribute(302, "disabled", _tabSwitching);
                builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTabAsync("preview")));
                builder.AddAttribute(304, Scope);
                builder.AddContent(305, Text("Write_Tab_Preview"));
                builder.CloseElement();
                builder.CloseElement();

                // Shown when a tab switch fails. The × button only clears _showTabSwitchError and
                // starts no retry.
                if (_showTabSwitchError)
                {
                    builder.OpenElement(306, "div");
                    builder.AddAttribute(307, "class", "write-page__restore-banner");
                    builder.AddAttribute(308, "role", "alert");
                    builder.AddAttribute(309, "data-testid", "write-page-tab-switch-error");
                    builder.AddAttribute(310, Scope);
                    builder.OpenElement(311, "span");
                    builder.AddAttribute(312, Scope);
                    builder.AddContent(313, Text("Write_TabSwitchFailed"));
                    builder.CloseElement();
                    builder.AddMarkupContent(314, "\r\n                        ");
                    builder.OpenElement(315, "button");
                    builder.AddAttribute(316, "type", "button");
                    builder.AddAttribute(317, "class", "os-btn os-btn-ghost os-btn-sm");
                    // The inline lambda sets a field. Because the callback is created with this as
                    // receiver, the component re-renders after it runs and the banner disappears.
                    builder.AddAttribute(318, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showTabSwitchError = false));
                    builder.AddAttribute(319, "aria-label", Text("Write_Discard"));
                    builder.AddAttribute(320, Scope);
                    builder.AddMarkupContent(321, "×");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Restore/discard banner for a locally kept copy of the draft.
                if (_showRestoreBanner)
                {
                    // role="status" rather than alert, so the offer to restore is announced
                    // politely. RestoreLocalAsync and DiscardLocalAsync are the only exits offered
                    // here.
                    builder.OpenElement(322, "div");
                    builder.AddAttribute(323, "class", "write-page__restore-banner");
                    builder.AddAttribute(324, "role", "status");
                    builder.AddAttribute(325, "data-testid", "write-restore-banner");
                    builder.AddAttribute(326, Scope);
                    builder.OpenElement(327, "span");
                    builder.AddAttribute(328, Scope);
                    builder.AddContent(329, Text("Write_LocalRestoreBanner"));
                    builder.CloseElement();
                    builder.AddMarkupContent(330, "\r\n                        ");
                    builder.OpenElement(331, "div");
                    builder.AddAttribute(332, "class", "write-page__button-row");
                    builder.AddAttribute(333, Scope);
                    builder.OpenElement(334, "button");
                    builder.AddAttribute(335, "type", "button");
                    builder.AddAttribute(336, "class", "os-btn os-btn-primary os-btn-sm");
                    builder.AddAttribute(337, "data-testid", "write-restore-btn");
                    builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreLocalAsync));
                    builder.AddAttribute(339, Scope);
                    builder.AddContent(340, Text("Write_Restore"));
                    builder.CloseElement();
                    builder.AddMarkupContent(341, "\r\n                            ");
                    builder.OpenElement(342, "button");
                    builder.AddAttribute(343, "type", "button");
                    builder.AddAttribute(344, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(345, "data-testid", "write-discard-btn");
                    builder.AddAttribute(346, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardLocalAsync));
                    builder.AddAttribute(347, Scope);
                    builder.AddContent(348, Text("Write_Discard"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The Write panel is the fallback: it renders whenever neither Details nor Preview
                // is active, including for a section value that matches neither.
                if (!IsActive("details") && !IsActive("preview"))
                {
                    BuildWritePanel(builder, Scope, Text);
                }

                // Preview and Details are checked separately. Each renders only when IsActive
                // returns true for its own section name.
                if (IsActive("preview"))
                {
                    BuildPreviewPanel(builder, Scope, Text);
                }

                if (IsActive("details"))
                {
                    BuildDetailsPanel(builder, Scope, Text);
                }
            }
            // Closes the editor container for all four load states. The assistant proposal below
            // is placed outside it.
            builder.CloseElement();

            // The proposal overlay needs both the show flag and non-null text. Setting
            // _showProposal without a proposed text renders nothing. Insert and dismiss go to
            // InsertProposal and DismissProposal.
            if (_showProposal && _proposedText != null)
            {
                builder.OpenComponent<AssistantDraftProposal>(838);
                builder.AddComponentParameter(839, "ProposedText", _proposedText);
                builder.AddComponentParameter(840, "OnInsert", EventCallback.Factory.Create(this, InsertProposal));
                builder.AddComponentParameter(841, "OnDismiss", EventCallback.Factory.Create(this, DismissProposal));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the Write tab: the story title field, then a two-column compose area with the chapter
    /// list on one side and the selected chapter's title and body editor on the other. It reads
    /// _draft.Chapters without a null check, so it must only be called from the draft-ready branch.
    /// </summary>
    private void BuildWritePanel(RenderTreeBuilder builder, string scope, Func<string, string> text)
    {
        builder.OpenElement(349, "section");
        builder.AddAttribute(350, "role", "tabpanel");
        builder.AddAttribute(351, "aria-label", text("Write_Tab_Write"));
        builder.AddAttribute(352, scope);
        builder.OpenElement(353, "div");
        builder.AddAttribute(354, "class", "write-page__field");
        builder.AddAttribute(355, scope);
        builder.OpenElement(356, "label");
        builder.AddAttribute(357, "class", "os-label");
        builder.AddAttribute(358, "for", "story-title");
        builder.AddAttribute(359, scope);
        builder.AddContent(360, text("Write_TitleLabel"));
        builder.CloseElement();
        builder.AddMarkupContent(361, "\r\n                            ");
        builder.OpenElement(362, "input");
        builder.AddAttribute(363, "id", "story-title");
        builder.AddAttribute(364, "class", "os-input write-page__title-input");
        // The input is written with value and an oninput handler instead of a two-way binding, so
        // every keystroke goes through OnTitleInput, and the rendered value is whatever _title
        // holds afterwards.
        builder.AddAttribute(365, "value", _title);
        builder.AddAttribute(366, "data-testid", "write-story-title");
        builder.AddAttribute(367, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTitleInput));
        builder.AddAttribute(368, "placeholder", text("Write_TitlePlaceholder"));
        // maxlength 120 caps the story title in the browser only; the chapter title allows 200.
        builder.AddAttribute(369, "maxlength", "120");
        builder.AddAttribute(370, scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(371, "\r\n\r\n                        ");

        builder.OpenElement(372, "div");
        builder.AddAttribute(373, "class", "write-page__compose");
        builder.AddAttribute(374, scope);
        builder.OpenElement(375, "div");
        builder.AddAttribute(376, "class", "write-page__chapter-nav");
        builder.AddAttribute(377, scope);
        builder.OpenElement(378, "div");
        builder.AddAttribute(379, "class", "write-page__field");
        builder.AddAttribute(380, scope);
        builder.OpenElement(381, "div");
        builder.AddAttribute(382, "class", "write-page__chapters-header");
        builder.AddAttribute(383, scope);
        builder.OpenElement(384, "span");
        builder.AddAttribute(385, "class", "os-label");
        builder.AddAttribute(386, scope);
        builder.AddContent(387, text("Write_ChaptersLabel"));
        builder.CloseElement();
        builder.AddMarkupContent(388, "\r\n                                        ");
        builder.OpenElement(389, "button");
        builder.AddAttribute(390, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(391, "type", "button");
        builder.AddAttribute(392, "data-testid", "write-add-chapter");
        // AddChapterAsync is the only way to create a chapter from this panel. It is offered
        // whether or not chapters already exist.
        builder.AddAttribute(393, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddChapterAsync));
        builder.AddAttribute(394, scope);
        builder.AddContent(395, text("Write_AddChapter"));
        builder.CloseElement();
        builder.CloseElement();

        // Reorder errors show a dismissible alert above the list. The × only clears _reorderFailed
        // and does not retry the move.
        if (_reorderFailed)
        {
            builder.OpenElement(396, "div");
            builder.AddAttribute(397, "class", "write-page__restore-banner");
            builder.AddAttribute(398, "role", "alert");
            builder.AddAttribute(399, "data-testid", "write-chapter-reorder-error");
            builder.AddAttribute(400, scope);
            builder.OpenElement(401, "span");
            builder.AddAttribute(402, scope);
            builder.AddContent(403, text("Write_ReorderFailed"));
            builder.CloseElement();
            builder.AddMarkupContent(404, "\r\n                                    ");
            builder.OpenElement(405, "button");
            builder.AddAttribute(406, "type", "button");
            builder.AddAttribute(407, "class", "os-btn os-btn-ghost os-btn-sm");
            builder.AddAttribute(408, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _reorderFailed = false));
            builder.AddAttribute(409, "aria-label", text("Write_Discard"));
            builder.AddAttribute(410, scope);
            builder.AddMarkupContent(411, "×");
            builder.CloseElement();
            builder.CloseElement();
        }

        // An empty chapter list replaces the ul with a prompt, so the chapter list test id is
        // absent until the first chapter exists.
        if (_draft.Chapters.Count == 0)
        {
            builder.OpenElement(412, "p");
            builder.AddAttribute(413, "class", "write-page__chapters-empty");
            builder.AddAttribute(414, scope);
            builder.AddContent(415, text("Write_AddFirstChapter"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(416, "ul");
            builder.AddAttribute(417, "class", "write-page__chapter-list");
            builder.AddAttribute(418, "data-testid", "write-chapter-list");
            builder.AddAttribute(419, scope);
            // Rows are rendered in the order of _draft.Chapters. The move buttons further down are
            // the only reorder path offered here, and they act through MoveChapterAsync rather
            // than changing this list directly.
            foreach (ChapterDto chapter in _draft.Chapters)
            {
                // A chapter counts as selected when its id equals _selectedChapterId. A null
                // selection matches no chapter, so no row is highlighted.
                bool isSelected = chapter.Id == _selectedChapterId;
                // The selected row shows the live _chapterTitle being typed rather than the stored
                // title, so edits appear in the list before they are saved.
                string label = isSelected ? _chapterTitle : chapter.Title;
                // Accessible names use the stored title, falling back to the untitled text when it
                // is blank. For a selected chapter stored as "" with "Dawn" typed, the row shows
                // "Dawn" while the button labels use the untitled text.
                string ariaTitle = string.IsNullOrWhiteSpace(chapter.Title) ? L["Write_ChapterUntitled"].Value : chapter.Title;

                builder.OpenElement(420, "li");
                // A selected row gets "is-selected"; otherwise null is appended, so the class is
                // just the base class.
                builder.AddAttribute(421, "class", "write-page__chapter-item " + (isSelected ? "is-selected" : null));
                builder.AddAttribute(422, "data-testid", "write-chapter-item");
                // Clicking anywhere on the row selects that chapter. The buttons inside stop
                // propagation so they do not also change the selection.
                builder.AddAttribute(423, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectChapter(chapter.Id)));
                builder.AddAttribute(424, scope);
                builder.OpenElement(425, "span");
                builder.AddAttribute(426, "class", "write-page__chapter-label");
                builder.AddAttribute(427, "data-testid", "write-chapter-label");
                builder.AddAttribute(428, scope);
                builder.AddContent(429, string.IsNullOrWhiteSpace(label) ? L["Write_ChapterUntitled"].Value : label);
                builder.CloseElement();

                // A serial arranges its staged chapters; once released a chapter's position is fixed.
                if (IsLiveSerial && !chapter.IsReleased)
                {
                    // Only staged chapters of a live serial get arrow buttons. CanMoveUp and
                    // CanMoveDown decide each arrow separately, so a row may show one, both or
                    // neither.
                    if (CanMoveUp(chapter))
                    {
                        builder.OpenElement(430, "button");
                        builder.AddAttribute(431, "type", "button");
                        builder.AddAttribute(432, "class", "os-btn os-btn-ghost os-btn-sm write-page__chapter-move");
                        builder.AddAttribute(433, "data-testid", $"write-chapter-move-up-{chapter.Id}");
                        builder.AddAttribute(434, "title", text("Write_MoveChapterUp"));
                        // The format string from L is filled with ariaTitle as its first argument,
                        // so each arrow is announced with its chapter's name.
                        builder.AddAttribute(435, "aria-label", string.Format(L["Write_MoveChapterUpAriaLabel"].Value, ariaTitle));
                        builder.AddAttribute(436, "disabled", _reorderBusy);
                        // Stopping click propagation keeps the row's SelectChapter handler from
                        // firing when an arrow is pressed.
                        builder.AddEventStopPropagationAttribute(437, "onclick", true);
                        // MoveChapterAsync takes a signed step: -1 moves the chapter one place up,
                        // +1 one place down. Both arrows are disabled while _reorderBusy is set.
                        builder.AddAttribute(438, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveChapterAsync(chapter.Id, -1)));
                        builder.AddAttribute(439, scope);
                        builder.AddMarkupContent(440, "▲");
                        builder.CloseElement();
                    }
                    if (CanMoveDown(chapter))
                    {
                        builder.OpenElement(441, "button");
                        builder.AddAttribute(442, "type", "button");
                        builder.AddAttribute(443, "class", "os-btn os-btn-ghost os-btn-sm write-page__chapter-move");
                        builder.AddAttribute(444, "data-testid", $"write-chapter-move-down-{chapter.Id}");
                        builder.AddAttribute(445, "title", text("Write_MoveChapterDown"));
                        builder.AddAttribute(446, "aria-label", string.Format(L["Write_MoveChapterDownAriaLabel"].Value, ariaTitle));
                        builder.AddAttribute(447, "disabled", _reorderBusy);
                        builder.AddEventStopPropagationAttribute(448, "onclick", true);
                        builder.AddAttribute(449, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveChapterAsync(chapter.Id, 1)));
                        builder.AddAttribute(450, scope);
                        builder.AddMarkupContent(451, "▼");
                        builder.CloseElement();
                    }
                }

                if (IsLiveSerial)
                {
                    // On a live serial every chapter shows its release state: a released chapter
                    // gets a plain success badge with no actions, and a staged one gets two
                    // controls that both open the release confirmation.
                    if (chapter.IsReleased)
                    {
                        builder.OpenElement(452, "span");
                        builder.AddAttribute(453, "class", "os-badge os-badge-success");
                        builder.AddAttribute(454, "data-testid", "write-chapter-released");
                        builder.AddAttribute(455, scope);
                        builder.AddContent(456, text("Write_ChapterReleased"));
                        builder.CloseElement();
                    }
                    else
                    {
                        // The staged badge is itself a button. It and the explicit Release button
                        // both call OpenSerialConfirm with the Release kind and this chapter's id,
                        // so either one opens the same confirmation.
                        builder.OpenElement(457, "button");
                        builder.AddAttribute(458, "type", "button");
                        builder.AddAttribute(459, "class", "os-badge os-badge-warning write-page__chapter-staged-btn");
                        builder.AddAttribute(460, "data-testid", "write-chapter-staged");
                        builder.AddAttribute(461, "disabled", _serialBusy);
                        builder.AddEventStopPropagationAttribute(462, "onclick", true);
                        builder.AddAttribute(463, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSerialConfirm(SerialConfirmKind.Release, chapter.Id)));
                        builder.AddAttribute(464, "aria-label", string.Format(L["Write_ReleaseChapterAriaLabel"].Value, ariaTitle));
                        builder.AddAttribute(465, scope);
                        builder.AddContent(466, text("Write_ChapterStaged"));
                        builder.CloseElement();
                        builder.AddMarkupContent(467, "\r\n                                                    ");
                        builder.OpenElement(468, "button");
                        builder.AddAttribute(469, "class", "os-btn os-btn-outline os-btn-sm write-page__chapter-release");
                        builder.AddAttribute(470, "type", "button");
                        builder.AddAttribute(471, "data-testid", "write-chapter-release");
                        builder.AddAttribute(472, "disabled", _serialBusy);
                        // Like the staged badge, this button stops click propagation so releasing
                        // does not also select the row.
                        builder.AddEventStopPropagationAttribute(473, "onclick", true);
                        builder.AddAttribute(474, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSerialConfirm(SerialConfirmKind.Release, chapter.Id)));
                        builder.AddAttribute(475, "aria-label", string.Format(L["Write_ReleaseChapterAriaLabel"].Value, ariaTitle));
                        builder.AddAttribute(476, scope);
                        builder.AddContent(477, text("Write_ReleaseChapter"));
                        builder.CloseElement();
                    }

                    // Narration badge, only when this chapter has narration.
                    if (_instalmentNarration is { HasNarration: true } narrationOverview
                        && narrationOverview.For(chapter.Id) is { } narrationStatus)
                    {
                        builder.OpenComponent<InstalmentNarrationBadge>(478);
                        builder.AddComponentParameter(479, "ChapterId", chapter.Id);
                        builder.AddComponentParameter(480, "Status", narrationStatus.Status);
                        builder.CloseComponent();
                    }
                }

                // Delete is offered on any chapter of a non-serial draft and on staged chapters of
                // a live serial. Released serial chapters have no delete button.
                if (!IsLiveSerial || !chapter.IsReleased)
                {
                    builder.OpenElement(481, "button");
                    builder.AddAttribute(482, "class", "os-btn os-btn-ghost os-btn-sm write-page__chapter-remove");
                    builder.AddAttribute(483, "type", "button");
                    builder.AddAttribute(484, "data-testid", "write-chapter-delete");
                    // _deletingChapterIds tracks deletions in flight per chapter, so one row can
                    // be busy while the others stay clickable. A second click on the same row is
                    // blocked until its id leaves the set.
                    builder.AddAttribute(485, "disabled", _deletingChapterIds.Contains(chapter.Id));
                    // A null value leaves the attribute out of the rendered element, so aria-busy
                    // appears only while that chapter is being deleted.
                    builder.AddAttribute(486, "aria-busy", _deletingChapterIds.Contains(chapter.Id) ? "true" : null);
                    builder.AddEventStopPropagationAttribute(487, "onclick", true);
                    builder.AddAttribute(488, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteChapterAsync(chapter.Id)));
                    builder.AddAttribute(489, "aria-label", text("Write_DeleteChapter"));
                    builder.AddAttribute(490, scope);
                    builder.AddMarkupContent(491, "×");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(492, "\r\n\r\n                            ");

        builder.OpenElement(493, "div");
        builder.AddAttribute(494, "class", "write-page__chapter-edit");
        builder.AddAttribute(495, scope);
        // The edit column stays empty until a chapter is selected. The pattern also copies the id
        // into activeId for the editor key below.
        if (_selectedChapterId is int activeId)
        {
            builder.OpenElement(496, "div");
            builder.AddAttribute(497, "class", "write-page__field");
            builder.AddAttribute(498, scope);
            builder.OpenElement(499, "label");
            builder.AddAttribute(500, "class", "os-label");
            builder.AddAttribute(501, "for", "chapter-title");
            builder.AddAttribute(502, scope);
            builder.AddContent(503, text("Write_ChapterTitle"));
            builder.CloseElement();
            builder.AddMarkupContent(504, "\r\n                                        ");
            builder.OpenElement(505, "input");
            builder.AddAttribute(506, "id", "chapter-title");
            builder.AddAttribute(507, "class", "os-input");
            // The chapter title input follows the same value-plus-oninput pattern as the story
            // title, routed through OnChapterTitleInput. Its text is what the selected list row
            // shows.
            builder.AddAttribute(508, "value", _chapterTitle);
            builder.AddAttribute(509, "data-testid", "write-chapter-title");
            builder.AddAttribute(510, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChapterTitleInput));
            builder.AddAttribute(511, "maxlength", "200");
            builder.AddAttribute(512, scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(513, "div");
            builder.AddAttribute(514, "class", "write-page__field");
            builder.AddAttribute(515, scope);
            builder.OpenElement(516, "label");
            builder.AddAttribute(517, "class", "os-label");
            builder.AddAttribute(518, scope);
            builder.AddContent(519, text("Write_ContentLabel"));
            builder.CloseElement();
            builder.AddMarkupContent(520, "\r\n                                        ");
            // The key makes the editor rebuild per chapter, so a buffer from the
            // previous chapter is never echoed back into the new one.
            builder.OpenComponent<WysiwygEditor>(521);
            // The editor gets the current _chapterContent as Html, and its edits come back through
            // HandleChapterContentChanged, which is what keeps the two in step.
            builder.AddComponentParameter(522, "Html", _chapterContent);
            builder.AddComponentParameter(523, "HtmlChanged", EventCallback.Factory.Create<string>(this, HandleChapterContentChanged));
            builder.AddComponentParameter(524, "Placeholder", text("Write_ContentPlaceholder"));
            // Only "de" maps to "de-DE"; any other _language value, including "en" or an empty
            // one, gives the editor "en-US".
            builder.AddComponentParameter(525, "Language", _language == "de" ? "de-DE" : "en-US");
            builder.SetKey(activeId);
            // Stores the live editor instance in _editor. Since the key changes per chapter, a new
            // instance is captured each time the selection moves.
            builder.AddComponentReferenceCapture(526, value => _editor = (WysiwygEditor)value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the Preview tab. With no selected chapter it shows only an empty-state message.
    /// Otherwise it shows a hint, an optional whitespace notice and a StoryReader fed from
    /// PreviewChapters. Like the write panel it reads _draft without a null check.
    /// </summary>
    private void BuildPreviewPanel(RenderTreeBuilder builder, string scope, Func<string, string> text)
    {
        // Preview renders the locally typed content through the reader in preview mode.
        builder.OpenElement(527, "section");
        builder.AddAttribute(528, "role", "tabpanel");
        builder.AddAttribute(529, "aria-label", text("Write_Tab_Preview"));
        builder.AddAttribute(530, "class", "write-page__preview-panel");
        builder.AddAttribute(531, "data-testid", "write-preview-surface");
        builder.AddAttribute(532, scope);
        if (_selectedChapterId is null)
        {
            builder.OpenElement(533, "p");
            builder.AddAttribute(534, "class", "write-page__chapters-empty");
            builder.AddAttribute(535, "data-testid", "write-preview-empty");
            builder.AddAttribute(536, scope);
            builder.AddContent(537, text("Write_Preview_NoChapter"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(538, "p");
            builder.AddAttribute(539, "class", "write-page__preview-hint");
            builder.AddAttribute(540, "data-testid", "write-preview-hint");
            builder.AddAttribute(541, scope);
            builder.AddContent(542, text("Write_Preview_Hint"));
            builder.CloseElement();
            // The notice appears only when PreviewWhitespaceFixups is positive. Zero, or any
            // negative value, hides it.
            if (PreviewWhitespaceFixups > 0)
            {
                builder.OpenElement(543, "div");
                builder.AddAttribute(544, "class", "write-page__preview-notice");
                builder.AddAttribute(545, "role", "status");
                builder.AddAttribute(546, "data-testid", "write-preview-whitespace-notice");
                builder.AddAttribute(547, scope);
                // L's indexer gets the fixup count as an argument, so a count of 3 is passed as 3
                // for the notice text.
                builder.AddContent(548, L["Write_Preview_WhitespaceNotice", PreviewWhitespaceFixups].Value);
                builder.CloseElement();
            }
            builder.OpenElement(549, "div");
            builder.AddAttribute(550, "class", "write-page__preview-pane");
            // The pane's data-theme switches between "dark" and "light" from _previewIsDark. The
            // reader inside does not receive the flag directly.
            builder.AddAttribute(551, "data-theme", _previewIsDark ? "dark" : "light");
            builder.AddAttribute(552, "data-testid", "write-preview-pane");
            builder.AddAttribute(553, scope);
            builder.OpenComponent<StoryReader>(554);
            // The reader gets PreviewChapters rather than the stored chapters.
            builder.AddComponentParameter(555, "Chapters", PreviewChapters);
            // The current page is owned by this component. The reader reports page changes through
            // HandlePreviewPageChanged and gets the stored _previewPage back on the next render.
            builder.AddComponentParameter(556, "CurrentPage", _previewPage);
            builder.AddComponentParameter(557, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePreviewPageChanged));
            // The reader is put in preview mode with ads turned off, and it still receives the
            // real story id.
            builder.AddComponentParameter(558, "PreviewMode", true);
            builder.AddComponentParameter(559, "AdsEnabled", false);
            builder.AddComponentParameter(560, "StoryId", _draft.Id);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the Details tab: category pickers and language, the AI flag, tags, character and
    /// location rows, and the licence choice. Each field writes back through its own handler. It
    /// reads _categoryPath at indexes 0 to 3, so that array must hold at least four entries.
    /// </summary>
    private void BuildDetailsPanel(RenderTreeBuilder builder, string scope, Func<string, string> text)
    {
        builder.OpenElement(561, "section");
        builder.AddAttribute(562, "role", "tabpanel");
        builder.AddAttribute(563, "aria-label", text("Write_Tab_Details"));
        builder.AddAttribute(564, "class", "write-page__details-panel");
        builder.AddAttribute(565, scope);
        builder.OpenElement(566, "div");
        builder.AddAttribute(567, "class", "write-page__field");
        builder.AddAttribute(568, scope);
        builder.OpenElement(569, "span");
        builder.AddAttribute(570, "class", "os-label");
        builder.AddAttribute(571, scope);
        builder.AddContent(572, text("Write_Metadata"));
        // The help hint is rendered inside the label's span, right after the label text, so the
        // two stay together.
        builder.OpenComponent<HelpHint>(573);
        builder.AddComponentParameter(574, "HelpKey", "categories-and-tags");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(575, "\r\n                            ");

        // Category pickers walk _categories to fill each child dropdown from the
        // parent level's selection.
        builder.OpenElement(576, "div");
        builder.AddAttribute(577, "class", "write-page__category-grid");
        builder.AddAttribute(578, "data-testid", "write-category-grid");
        builder.AddAttribute(579, scope);
        builder.OpenElement(580, "select");
        builder.AddAttribute(581, "class", "os-input write-page__select");
        builder.AddAttribute(582, "data-testid", "write-category-select-0");
        // Level 0 shows _categoryPath[0]. Here 0 means nothing chosen, matching the default
        // option's value.
        builder.AddAttribute(583, "value", _categoryPath[0]);
        builder.AddAttribute(584, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCategoryLevelChanged(0, e)));
        builder.AddAttribute(585, scope);
        builder.OpenElement(586, "option");
        builder.AddAttribute(587, "value", "0");
        builder.AddAttribute(588, scope);
        builder.AddContent(589, text("Write_CategoryDefault"));
        builder.CloseElement();
        // The first select lists only root categories, those whose ParentCategoryId is null.
        foreach (CategoryDto category in _categories.Where(c => c.ParentCategoryId == null))
        {
            builder.OpenElement(590, "option");
            builder.AddAttribute(591, "value", category.Id);
            builder.AddAttribute(592, scope);
            builder.AddContent(593, category.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(594, "\r\n                                ");
        builder.OpenElement(595, "select");
        builder.AddAttribute(596, "class", "os-input write-page__select");
        builder.AddAttribute(597, "data-testid", "write-language-select");
        // The language select shares the grid with the root category select. Its "en"/"de" value
        // also picks the editor's language on the Write tab.
        builder.AddAttribute(598, "value", _language);
        builder.AddAttribute(599, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnLanguageChanged));
        builder.AddAttribute(600, scope);
        builder.OpenElement(601, "option");
        builder.AddAttribute(602, "value", "en");
        builder.AddAttribute(603, scope);
        builder.AddContent(604, text("Write_LanguageEn"));
        builder.CloseElement();
        builder.AddMarkupContent(605, "\r\n                                    ");
        builder.OpenElement(606, "option");
        builder.AddAttribute(607, "value", "de");
        builder.AddAttribute(608, scope);
        builder.AddContent(609, text("Write_LanguageDe"));
        builder.CloseElement();
        builder.CloseElement();
        // This closes the category grid. The nested level selects from the loop below are rendered
        // after the grid, inside the same field block.
        builder.CloseElement();

        // Levels 1..3 share an identical shape; each iteration copies the level so
        // the change handler keeps its own value.
        for (int level = 1; level < 4; level++)
        {
            int lvl = level;
            // Each level's options come from the id chosen one level up. With _categoryPath [5,
            // 12, 0, 0], level 1 lists children of 5, level 2 lists children of 12, and level 3
            // gets parent 0.
            int parentId = _categoryPath[lvl - 1];
            // The parentId > 0 check means an unchosen parent (0) yields no options even if some
            // category has ParentCategoryId 0.
            List<CategoryDto> options = _categories
                .Where(c => c.ParentCategoryId == parentId && parentId > 0)
                .ToList();
            // The first empty level ends the loop, so deeper levels never render below a gap. In
            // the example above, level 3 has parent 0, no options, and the loop stops.
            if (options.Count == 0)
            {
                break;
            }
            builder.OpenElement(610, "select");
            builder.AddAttribute(611, "class", "os-input write-page__select write-page__select--nested");
            builder.AddAttribute(612, "data-testid", $"write-category-select-{lvl}");
            builder.AddAttribute(613, "value", _categoryPath[lvl]);
            builder.AddAttribute(614, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCategoryLevelChanged(lvl, e)));
            builder.AddAttribute(615, scope);
            builder.OpenElement(616, "option");
            builder.AddAttribute(617, "value", "0");
            builder.AddAttribute(618, scope);
            builder.AddContent(619, text("Write_SubcategoryDefault"));
            builder.CloseElement();
            foreach (CategoryDto option in options)
            {
                builder.OpenElement(620, "option");
                // Option values are category ids, so the handler for the level receives the chosen
                // id as the event value. The default option posts "0".
                builder.AddAttribute(621, "value", option.Id);
                builder.AddAttribute(622, scope);
                builder.AddContent(623, option.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(624, "\r\n\r\n                        ");

        // One story-level AI flag.
        builder.OpenElement(625, "div");
        builder.AddAttribute(626, "class", "write-page__field");
        builder.AddAttribute(627, scope);
        builder.OpenElement(628, "span");
        builder.AddAttribute(629, "class", "os-label");
        builder.AddAttribute(630, scope);
        builder.AddContent(631, text("Write_AiPrompt"));
        builder.CloseElement();
        builder.AddMarkupContent(632, "\r\n                            ");
        builder.OpenElement(633, "div");
        builder.AddAttribute(634, "class", "write-page__button-row");
        builder.AddAttribute(635, scope);
        builder.OpenElement(636, "button");
        builder.AddAttribute(637, "type", "button");
        // Each button is styled primary only when _isAi equals its own value. Clicking goes
        // through SetAi with true or false.
        builder.AddAttribute(638, "class", "os-btn " + (_isAi == true ? "os-btn-primary" : "os-btn-outline") + " os-btn-sm");
        builder.AddAttribute(639, "data-testid", "write-ai-yes");
        builder.AddAttribute(640, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAi(true)));
        builder.AddAttribute(641, scope);
        builder.AddContent(642, text("Write_AiYes"));
        builder.CloseElement();
        builder.AddMarkupContent(643, "\r\n                                ");
        builder.OpenElement(644, "button");
        builder.AddAttribute(645, "type", "button");
        builder.AddAttribute(646, "class", "os-btn " + (_isAi == false ? "os-btn-primary" : "os-btn-outline") + " os-btn-sm");
        builder.AddAttribute(647, "data-testid", "write-ai-no");
        builder.AddAttribute(648, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAi(false)));
        builder.AddAttribute(649, scope);
        builder.AddContent(650, text("Write_AiNo"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(651, "\r\n\r\n                        ");

        builder.OpenElement(652, "div");
        builder.AddAttribute(653, "class", "write-page__field");
        builder.AddAttribute(654, scope);
        builder.OpenElement(655, "span");
        builder.AddAttribute(656, "class", "os-label");
        builder.AddAttribute(657, scope);
        builder.AddContent(658, text("Write_Tags"));
        builder.CloseElement();
        builder.AddMarkupContent(659, "\r\n                            ");
        // TagInputField gets the current _tags and reports the new list through HandleTagsChanged.
        // The tag list is kept by that handler, not by this markup.
        builder.OpenComponent<TagInputField>(660);
        builder.AddComponentParameter(661, "Tags", _tags);
        builder.AddComponentParameter(662, "TagsChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(this, HandleTagsChanged));
        builder.AddComponentParameter(663, "Placeholder", text("Write_TagsPlaceholder"));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(664, "\r\n\r\n                        ");

        // Characters / Locations — plain rows in the same { Name } shape the publish flow sends.
        builder.OpenElement(665, "div");
        builder.AddAttribute(666, "class", "write-page__field");
        builder.AddAttribute(667, scope);
        builder.OpenElement(668, "span");
        builder.AddAttribute(669, "class", "os-label");
        builder.AddAttribute(670, scope);
        builder.AddContent(671, text("Write_Characters"));
        builder.CloseElement();
        builder.AddMarkupContent(672, "\r\n                            ");
        builder.OpenElement(673, "div");
        builder.AddAttribute(674, "class", "write-page__character-list");
        builder.AddAttribute(675, scope);
        // One card per entry in _characters, addressed by position. Each card has name, estimated
        // age and description fields plus a remove button.
        for (int i = 0; i < _characters.Count; i++)
        {
            // Each handler captures its own copy of the index. Without it, every lambda would
            // share the loop variable and act on the entry at _characters.Count.
            int index = i;
            builder.OpenElement(676, "div");
            builder.AddAttribute(677, "class", "write-page__entity-card");
            builder.AddAttribute(678, "data-testid", "write-character-card");
            builder.AddAttribute(679, scope);
            builder.OpenElement(680, "div");
            builder.AddAttribute(681, "class", "write-page__character-row");
            builder.AddAttribute(682, scope);
            builder.OpenElement(683, "input");
            builder.AddAttribute(684, "class", "os-input");
            builder.AddAttribute(685, "value", _characters[index].Name);
            // Name, age and description each have their own input handler taking the row index, so
            // typing in one field changes only that property of that entry.
            builder.AddAttribute(686, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCharacterNameInput(index, e)));
            builder.AddAttribute(687, "placeholder", text("Write_CharacterPlaceholder"));
            builder.AddAttribute(688, "maxlength", "100");
            builder.AddAttribute(689, scope);
            builder.CloseElement();
            builder.AddMarkupContent(690, "\r\n                                            ");
            builder.OpenElement(691, "input");
            builder.AddAttribute(692, "class", "os-input write-page__entity-age");
            builder.AddAttribute(693, "value", _characters[index].EstimatedAge);
            builder.AddAttribute(694, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCharacterAgeInput(index, e)));
            builder.AddAttribute(695, "placeholder", text("Write_CharacterAgePlaceholder"));
            builder.AddAttribute(696, "maxlength", "100");
            builder.AddAttribute(697, scope);
            builder.CloseElement();
            builder.AddMarkupContent(698, "\r\n                                            ");
            builder.OpenElement(699, "button");
            builder.AddAttribute(700, "type", "button");
            builder.AddAttribute(701, "class", "os-btn os-btn-ghost os-btn-sm");
            // Removal is by index. Rows carry no key, so after removing entry 1 of 3 the former
            // entry 2 is rendered in position 1 with freshly captured indexes.
            builder.AddAttribute(702, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveCharacter(index)));
            builder.AddAttribute(703, "aria-label", text("Write_RemoveCharacter"));
            builder.AddAttribute(704, scope);
            builder.AddMarkupContent(705, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(706, "\r\n                                        ");
            builder.OpenElement(707, "textarea");
            builder.AddAttribute(708, "class", "os-input write-page__entity-description");
            builder.AddAttribute(709, "value", _characters[index].Description);
            builder.AddAttribute(710, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCharacterDescriptionInput(index, e)));
            builder.AddAttribute(711, "placeholder", text("Write_CharacterDescriptionPlaceholder"));
            builder.AddAttribute(712, "rows", "2");
            builder.AddAttribute(713, "maxlength", "1000");
            builder.AddAttribute(714, scope);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(715, "\r\n                            ");
        builder.OpenElement(716, "button");
        builder.AddAttribute(717, "type", "button");
        builder.AddAttribute(718, "class", "os-btn os-btn-outline os-btn-sm");
        // AddCharacter appends a row; the card appears on the re-render that follows the click.
        builder.AddAttribute(719, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCharacter));
        builder.AddAttribute(720, scope);
        builder.AddContent(721, text("Write_AddCharacter"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(722, "\r\n\r\n                        ");

        builder.OpenElement(723, "div");
        builder.AddAttribute(724, "class", "write-page__field");
        builder.AddAttribute(725, scope);
        builder.OpenElement(726, "span");
        builder.AddAttribute(727, "class", "os-label");
        builder.AddAttribute(728, scope);
        builder.AddContent(729, text("Write_Locations"));
        builder.CloseElement();
        builder.AddMarkupContent(730, "\r\n                            ");
        builder.OpenElement(731, "span");
        builder.AddAttribute(732, "class", "write-page__field-hint");
        builder.AddAttribute(733, scope);
        builder.AddContent(734, text("Write_LocationsHint"));
        builder.CloseElement();
        builder.AddMarkupContent(735, "\r\n                            ");
        builder.OpenElement(736, "div");
        builder.AddAttribute(737, "class", "write-page__character-list");
        builder.AddAttribute(738, scope);
        // Locations repeat the character card layout with a name and a description only, and use
        // the same per-index handler pattern.
        for (int i = 0; i < _locations.Count; i++)
        {
            int index = i;
            builder.OpenElement(739, "div");
            builder.AddAttribute(740, "class", "write-page__entity-card");
            builder.AddAttribute(741, "data-testid", "write-location-card");
            builder.AddAttribute(742, scope);
            builder.OpenElement(743, "div");
            builder.AddAttribute(744, "class", "write-page__character-row");
            builder.AddAttribute(745, scope);
            builder.OpenElement(746, "input");
            builder.AddAttribute(747, "class", "os-input");
            builder.AddAttribute(748, "value", _locations[index].Name);
            builder.AddAttribute(749, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnLocationNameInput(index, e)));
            builder.AddAttribute(750, "placeholder", text("Write_LocationNamePlaceholder"));
            builder.AddAttribute(751, "maxlength", "200");
            builder.AddAttribute(752, scope);
            builder.CloseElement();
            builder.AddMarkupContent(753, "\r\n                                            ");
            builder.OpenElement(754, "button");
            builder.AddAttribute(755, "type", "button");
            builder.AddAttribute(756, "class", "os-btn os-btn-ghost os-btn-sm");
            // RemoveLocation also works by position, like RemoveCharacter.
            builder.AddAttribute(757, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveLocation(index)));
            builder.AddAttribute(758, "aria-label", text("Write_RemoveLocation"));
            builder.AddAttribute(759, scope);
            builder.AddMarkupContent(760, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(761, "\r\n                                        ");
            builder.OpenElement(762, "textarea");
            builder.AddAttribute(763, "class", "os-input write-page__entity-description");
            builder.AddAttribute(764, "value", _locations[index].Description);
            builder.AddAttribute(765, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnLocationDescriptionInput(index, e)));
            builder.AddAttribute(766, "placeholder", text("Write_LocationDescriptionPlaceholder"));
            builder.AddAttribute(767, "rows", "2");
            builder.AddAttribute(768, "maxlength", "1000");
            builder.AddAttribute(769, scope);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(770, "\r\n                            ");
        builder.OpenElement(771, "button");
        builder.AddAttribute(772, "type", "button");
        builder.AddAttribute(773, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(774, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddLocation));
        builder.AddAttribute(775, scope);
        builder.AddContent(776, text("Write_AddLocation"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(777, "\r\n\r\n                        ");

        // The select shows the short licence label; the full description sits in the hint below.
        builder.OpenElement(778, "div");
        builder.AddAttribute(779, "class", "write-page__field");
        builder.AddAttribute(780, scope);
        builder.OpenElement(781, "label");
        builder.AddAttribute(782, "class", "os-label");
        builder.AddAttribute(783, "for", "story-copyright");
        builder.AddAttribute(784, scope);
        builder.AddContent(785, text("Write_Copyright"));
        builder.CloseElement();
        builder.AddMarkupContent(786, "\r\n                            ");
        builder.OpenElement(787, "select");
        builder.AddAttribute(788, "id", "story-copyright");
        builder.AddAttribute(789, "class", "os-input write-page__select");
        builder.AddAttribute(790, "data-testid", "write-copyright-select");
        // _copyright holds the stored option value, one of the fixed English strings below. The
        // visible labels come from the text lookup, so translation does not change what is saved.
        builder.AddAttribute(791, "value", _copyright);
        builder.AddAttribute(792, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCopyrightChanged));
        builder.AddAttribute(793, scope);
        builder.OpenElement(794, "option");
        builder.AddAttribute(795, "value", "All Rights Reserved");
        builder.AddAttribute(796, scope);
        builder.AddContent(797, text("Write_Copyright_AllRights"));
        builder.CloseElement();
        builder.AddMarkupContent(798, "\r\n                                ");
        builder.OpenElement(799, "option");
        builder.AddAttribute(800, "value", "Public Domain");
        builder.AddAttribute(801, scope);
        builder.AddContent(802, text("Write_Copyright_PublicDomain"));
        builder.CloseElement();
        builder.AddMarkupContent(803, "\r\n                                ");
        builder.OpenElement(804, "option");
        builder.AddAttribute(805, "value", "CC BY");
        builder.AddAttribute(806, scope);
        builder.AddContent(807, text("Write_Copyright_CCBY"));
        builder.CloseElement();
        builder.AddMarkupContent(808, "\r\n                                ");
        builder.OpenElement(809, "option");
        builder.AddAttribute(810, "value", "CC BY-SA");
        builder.AddAttribute(811, scope);
        builder.AddContent(812, text("Write_Copyright_CCBYSA"));
        builder.CloseElement();
        builder.AddMarkupContent(813, "\r\n                                ");
        builder.OpenElement(814, "option");
        builder.AddAttribute(815, "value", "CC BY-NC");
        builder.AddAttribute(816, scope);
        builder.AddContent(817, text("Write_Copyright_CCBYNC"));
        builder.CloseElement();
        builder.AddMarkupContent(818, "\r\n                                ");
        builder.OpenElement(819, "option");
        builder.AddAttribute(820, "value", "CC BY-NC-SA");
        builder.AddAttribute(821, scope);
        builder.AddContent(822, text("Write_Copyright_CCBYNCSA"));
        builder.CloseElement();
        builder.AddMarkupContent(823, "\r\n                                ");
        builder.OpenElement(824, "option");
        builder.AddAttribute(825, "value", "CC BY-ND");
        builder.AddAttribute(826, scope);
        builder.AddContent(827, text("Write_Copyright_CCBYND"));
        builder.CloseElement();
        builder.AddMarkupContent(828, "\r\n                                ");
        builder.OpenElement(829, "option");
        builder.AddAttribute(830, "value", "CC BY-NC-ND");
        builder.AddAttribute(831, scope);
        builder.AddContent(832, text("Write_Copyright_CCBYNCND"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(833, "\r\n                            ");
        builder.OpenElement(834, "span");
        builder.AddAttribute(835, "class", "write-page__field-hint");
        builder.AddAttribute(836, scope);
        builder.AddContent(837, CopyrightDescription);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
