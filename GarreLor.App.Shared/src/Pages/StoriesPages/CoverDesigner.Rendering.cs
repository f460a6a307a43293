/*
 * Builds the cover designer page's markup by hand with RenderTreeBuilder, in one of three forms.
 * Visitors who are not logged in get a sign-in prompt. When Flags.CoverDesignerEnabled is false,
 * nothing renders past the stylesheet and title. Otherwise the page shows the studio: its top bar,
 * notices, optional tool and property docks around the canvas stage, a navigation lock and a
 * leave-confirmation dialog. Rendering only reads component state, apart from capturing the canvas
 * element reference. Each control passes input to a handler of this partial class through an
 * EventCallback bound to this component. Layers are listed top-down in the layer panel but emitted
 * bottom-up on the canvas, and both address a layer by its index into _layers.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Help;
using GarreLor.App.Shared.Pages.StoriesPages.Components;
using GarreLor.App.Shared.Services;
using GarreLor.CoverDesign.Model;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
///     Cover Designer — /write/{Id}/publish/cover/designer.
/// </summary>
public partial class CoverDesigner : IAsyncDisposable
{
    /// <summary>
    /// Every frame gets a fixed sequence number that grows in source order. The diff pairs old and
    /// new frames by these numbers, so a new element needs a fresh number rather than a reused or
    /// shifted one; otherwise the diff can pair unrelated frames. Inside loops each iteration
    /// repeats the same numbers, which is the expected pattern: since no key is set, repeated
    /// frames are paired by their order within the loop. Every OpenElement and OpenComponent must
    /// be balanced by a CloseElement or CloseComponent on every branch of each if.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The stylesheet and the title are emitted before the login check, so they appear in all
        // three outcomes. That includes the sign-in gate and the otherwise empty output when the
        // feature flag is off.
        builder.OpenComponent<PageStylesheets>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.CoverDesigner);
        builder.CloseComponent();
        // AddMarkupContent inserts its string as raw HTML without encoding, while AddContent
        // encodes text. In this method only constant whitespace and fixed icon markup go through
        // AddMarkupContent. Every variable string goes through AddContent or an attribute value.
        builder.AddMarkupContent(2, "\r\n");
        // PageTitle receives the designer title as child content, the same text as the studio's
        // h1. Because it is emitted before the branch, the browser tab carries that title on the
        // sign-in gate and during loading too.
        builder.OpenComponent<PageTitle>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(5, L["CoverDesigner_Title"].Value);
        }));
        builder.CloseComponent();

        // There are three outcomes. Not logged in shows the sign-in gate. Logged in with the flag
        // on shows the designer. Logged in with the flag off falls through both branches and
        // renders nothing further, so in that case no NavigationLock and no leave dialog exist.
        if (!AuthState.IsLoggedIn)
        {
            // The gate reuses the write page's classes and title text rather than cover-designer
            // ones, and it ends after LoginPrompt. None of the designer's handlers are wired up in
            // this branch.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "publish-page");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "write-page__auth-gate");
            builder.OpenElement(10, "h1");
            builder.AddAttribute(11, "class", "write-page__auth-title");
            builder.AddContent(12, L["Write_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");
            // LoginPrompt receives only a message. AuthState.IsLoggedIn is read at each render, so
            // the page switches out of the gate only when a re-render happens after sign-in.
            builder.OpenComponent<LoginPrompt>(14);
            builder.AddComponentParameter(15, "Message", L["Write_AuthMessage"].Value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Flags.CoverDesignerEnabled)
        {
            // NavigationLock is the first thing in the enabled branch, so it is rendered whether
            // or not _loaded is set. ConfirmExternalNavigation makes the browser ask before a
            // reload, a tab close or a URL outside the app while IsDirty is true. IsDirty is read
            // at each render, so the lock follows the latest state only after a re-render.
            builder.OpenComponent<NavigationLock>(16);
            builder.AddComponentParameter(17, "ConfirmExternalNavigation", IsDirty);
            // Navigations inside the app, including clicks on the back link in the header, reach
            // HandleBeforeInternalNavigationAsync with a LocationChangingContext, which can cancel
            // them. The leave dialog rendered at the end of this branch is driven separately by
            // _showLeaveConfirm.
            builder.AddComponentParameter(18, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, HandleBeforeInternalNavigationAsync));
            builder.CloseComponent();

            // The phone notice is emitted next to the studio, never instead of it. In this branch
            // both are always in the DOM and only their classes differ, so which one is seen is
            // decided by styling. role=status lets assistive technology announce the notice
            // without interrupting.
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "publish-page write-page__phone-only");
            builder.AddAttribute(21, "role", "status");
            builder.OpenElement(22, "h2");
            builder.AddAttribute(23, "class", "write-page__phone-title");
            builder.AddContent(24, L["Write_PhoneTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n        ");
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "write-page__phone-message");
            builder.AddContent(28, L["Write_PhoneOnlyMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The cover-studio wrapper is always emitted in the enabled branch. _loaded decides
            // whether it holds only the loading line or the full studio.
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "cover-studio");
            // Until _loaded is true the wrapper holds only this paragraph. No toolbar, dock or
            // canvas exists yet, so none of the editing controls or their handlers can be used
            // before loading ends.
            if (!_loaded)
            {
                builder.OpenElement(31, "p");
                builder.AddAttribute(32, "class", "write-page__chapters-empty");
                builder.AddContent(33, L["CoverDesigner_Loading"].Value);
                builder.CloseElement();
            }
            else
            {
                // The header bar holds, in this order: back link, title, undo and redo, a
                // decorative divider, the two dock toggles, and the Cancel and Save pair.
                builder.OpenElement(34, "header");
                builder.AddAttribute(35, "class", "cover-studio__bar");
                // The back link is a plain anchor with an href, not a C# handler. The router
                // therefore treats it as internal navigation, and it passes through the
                // NavigationLock above. The Cancel button leaves by calling BackToCover instead.
                builder.OpenElement(36, "a");
                builder.AddAttribute(37, "class", "cover-studio__back");
                builder.AddAttribute(38, "href", $"/write/{Id}/publish/cover");
                builder.AddAttribute(39, "data-testid", "cover-designer-back");
                builder.AddAttribute(40, "aria-label", L["CoverDesigner_Back"].Value);
                builder.AddAttribute(41, "title", L["CoverDesigner_Back"].Value);
                // The icon is fixed markup marked aria-hidden, so the link's accessible name comes
                // only from aria-label. The title attribute repeats that text as a tooltip.
                builder.AddMarkupContent(42, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" aria-hidden=\"true\"><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\" fill=\"currentColor\"></path></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n\r\n                    ");
                builder.OpenElement(44, "h1");
                builder.AddAttribute(45, "class", "cover-studio__title");
                builder.AddContent(46, L["CoverDesigner_Title"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(47, "\r\n\r\n                    ");
                // Undo and redo are icon buttons. Their names come from aria-label and title, and
                // the arrow glyph inside is inserted as fixed markup.
                builder.OpenElement(48, "button");
                builder.AddAttribute(49, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(50, "type", "button");
                builder.AddAttribute(51, "data-testid", "cover-designer-undo");
                builder.AddAttribute(52, "aria-label", L["CoverDesigner_Undo"].Value);
                builder.AddAttribute(53, "title", L["CoverDesigner_Undo"].Value);
                // Blazor renders a bool attribute by presence: true writes disabled and false
                // leaves it out. So the button is disabled exactly when CanUndo is false. The same
                // presence rule applies to every disabled and checked attribute in this method.
                builder.AddAttribute(54, "disabled", !CanUndo);
                // The callback is created with this component as its receiver, so the component
                // re-renders after Undo returns. On that render CanUndo and CanRedo are read again
                // for both buttons.
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
                builder.AddMarkupContent(56, "↶");
                builder.CloseElement();
                builder.AddMarkupContent(57, "\r\n                    ");
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(60, "type", "button");
                builder.AddAttribute(61, "data-testid", "cover-designer-redo");
                builder.AddAttribute(62, "aria-label", L["CoverDesigner_Redo"].Value);
                builder.AddAttribute(63, "title", L["CoverDesigner_Redo"].Value);
                builder.AddAttribute(64, "disabled", !CanRedo);
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
                builder.AddMarkupContent(66, "↷");
                builder.CloseElement();
                builder.AddMarkupContent(67, "\r\n\r\n                    <span class=\"cover-studio__bar-divider\" aria-hidden=\"true\"></span>\r\n\r\n                    ");
                builder.OpenElement(68, "button");
                // The class is built by concatenation, so the closed state leaves a trailing
                // space, which the browser ignores. The is-on class appears only while _toolsOpen
                // is true.
                builder.AddAttribute(69, "class", "cover-studio__dock-toggle " + (_toolsOpen ? "is-on" : ""));
                builder.AddAttribute(70, "type", "button");
                builder.AddAttribute(71, "data-testid", "cover-designer-toggle-tools");
                // aria-pressed is passed as the strings true and false rather than as a bool. A
                // bool would use presence rendering, and an attribute that is merely present
                // carries no pressed value for ARIA.
                builder.AddAttribute(72, "aria-pressed", _toolsOpen ? "true" : "false");
                builder.AddAttribute(73, "aria-label", L["CoverDesigner_ToggleTools"].Value);
                builder.AddAttribute(74, "title", L["CoverDesigner_ToggleTools"].Value);
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTools));
                builder.AddMarkupContent(76, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><rect x=\"3\" y=\"3\" width=\"7\" height=\"18\"></rect>\r\n                            <rect x=\"14\" y=\"3\" width=\"7\" height=\"18\"></rect></svg>\r\n                        ");
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "cover-studio__dock-toggle-label");
                builder.AddContent(79, L["CoverDesigner_ToggleTools"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(80, "\r\n\r\n                    ");
                // The properties toggle mirrors the tools toggle, using _propsOpen and
                // ToggleProps. The two flags are independent, so both docks can be open at once.
                builder.OpenElement(81, "button");
                builder.AddAttribute(82, "class", "cover-studio__dock-toggle " + (_propsOpen ? "is-on" : ""));
                builder.AddAttribute(83, "type", "button");
                builder.AddAttribute(84, "data-testid", "cover-designer-toggle-props");
                builder.AddAttribute(85, "aria-pressed", _propsOpen ? "true" : "false");
                builder.AddAttribute(86, "aria-label", L["CoverDesigner_ToggleProperties"].Value);
                builder.AddAttribute(87, "title", L["CoverDesigner_ToggleProperties"].Value);
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleProps));
                builder.AddMarkupContent(89, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><line x1=\"4\" y1=\"8\" x2=\"20\" y2=\"8\"></line>\r\n                            <line x1=\"4\" y1=\"16\" x2=\"20\" y2=\"16\"></line>\r\n                            <circle cx=\"9\" cy=\"8\" r=\"2\"></circle>\r\n                            <circle cx=\"15\" cy=\"16\" r=\"2\"></circle></svg>\r\n                        ");
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "cover-studio__dock-toggle-label");
                builder.AddContent(92, L["CoverDesigner_ToggleProperties"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(93, "\r\n\r\n                    ");
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "cover-studio__bar-actions");
                builder.OpenElement(96, "button");
                builder.AddAttribute(97, "class", "os-btn os-btn-ghost");
                builder.AddAttribute(98, "type", "button");
                builder.AddAttribute(99, "data-testid", "cover-designer-cancel");
                // Cancel and the back link both leave the designer, but by different paths: Cancel
                // runs BackToCover in C#, while the link navigates by href. Cancel has no disabled
                // state, so it can still be clicked while a save is running.
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToCover));
                builder.AddContent(101, L["CoverDesigner_Cancel"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(102, "\r\n                        ");
                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "class", "os-btn os-btn-primary");
                builder.AddAttribute(105, "type", "button");
                builder.AddAttribute(106, "data-testid", "cover-designer-save");
                // While _saving is true, the Save button is disabled and its label switches to the
                // saving text. This stops a second click from starting another SaveAsync until
                // _saving is false again. The saving status strip further down shows under the
                // same condition.
                builder.AddAttribute(107, "disabled", _saving);
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(109, _saving ? L["CoverDesigner_Saving"].Value : L["CoverDesigner_Save"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Only a non-empty _error produces the alert; an empty string renders nothing,
                // just like null. role=alert makes screen readers announce the message as soon as
                // it appears. AddContent encodes the message, so any markup in it shows as plain
                // text.
                if (!string.IsNullOrEmpty(_error))
                {
                    builder.OpenElement(110, "div");
                    builder.AddAttribute(111, "class", "cover-designer__error");
                    builder.AddAttribute(112, "role", "alert");
                    builder.AddAttribute(113, "data-testid", "cover-designer-error");
                    builder.AddContent(114, _error);
                    builder.CloseElement();
                }
                // The reset notice borrows the error styling class but uses role=status, so it is
                // announced without interrupting. It does not depend on _error, and the two can
                // show at the same time.
                if (!string.IsNullOrEmpty(_backgroundResetNotice))
                {
                    builder.OpenElement(115, "div");
                    builder.AddAttribute(116, "class", "cover-designer__error");
                    builder.AddAttribute(117, "role", "status");
                    builder.AddAttribute(118, "data-testid", "cover-designer-background-reset-notice");
                    builder.AddContent(119, _backgroundResetNotice);
                    builder.CloseElement();
                }
                // The banner shows while _showRestoreBanner is true and offers exactly two
                // choices, RestoreLocalSnapshot and DiscardLocalSnapshotAsync. Neither button is
                // ever disabled. Nothing in this render hides the banner, so it stays until one of
                // the handlers changes the flag.
                if (_showRestoreBanner)
                {
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "cover-designer__restore-banner");
                    builder.AddAttribute(122, "role", "status");
                    builder.AddAttribute(123, "data-testid", "cover-designer-restore-banner");
                    builder.OpenElement(124, "span");
                    builder.AddAttribute(125, "class", "cover-designer__restore-copy");
                    builder.AddContent(126, L["CoverDesigner_RestoreBanner"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(127, "\r\n                        ");
                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "class", "cover-designer__restore-actions");
                    builder.OpenElement(130, "button");
                    builder.AddAttribute(131, "type", "button");
                    builder.AddAttribute(132, "class", "os-btn os-btn-primary os-btn-sm");
                    builder.AddAttribute(133, "data-testid", "cover-designer-restore-local");
                    builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreLocalSnapshot));
                    builder.AddContent(135, L["CoverDesigner_RestoreLocal"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(136, "\r\n                            ");
                    builder.OpenElement(137, "button");
                    builder.AddAttribute(138, "type", "button");
                    builder.AddAttribute(139, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(140, "data-testid", "cover-designer-discard-local");
                    builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardLocalSnapshotAsync));
                    builder.AddContent(142, L["CoverDesigner_DiscardLocal"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The saving strip renders under the same condition that disables Save.
                // aria-live=polite makes its appearance announced. The spinner span is decorative
                // and hidden from assistive technology.
                if (_saving)
                {
                    builder.OpenElement(143, "div");
                    builder.AddAttribute(144, "class", "cover-designer__saving-status");
                    builder.AddAttribute(145, "role", "status");
                    builder.AddAttribute(146, "aria-live", "polite");
                    builder.AddAttribute(147, "data-testid", "cover-designer-saving-status");
                    builder.AddMarkupContent(148, "<span class=\"cover-designer__spinner\" aria-hidden=\"true\"></span>\r\n                        ");
                    builder.OpenElement(149, "span");
                    builder.AddAttribute(150, "class", "cover-designer__pending-copy");
                    builder.OpenElement(151, "span");
                    builder.AddAttribute(152, "class", "cover-designer__pending-title");
                    builder.AddContent(153, L["CoverDesigner_Saving"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(154, "\r\n                            ");
                    builder.OpenElement(155, "span");
                    builder.AddAttribute(156, "class", "cover-designer__pending-detail");
                    builder.AddContent(157, L["CoverDesigner_SavingStatusDetail"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // In DOM order the body holds the tools dock when open, the stage, the properties
                // dock when open, and the scrim when either dock is open. Closing a dock removes
                // its whole subtree, so every panel inside is rebuilt from state when the dock
                // reopens.
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "cover-studio__body");
                // The tools dock stacks four sections: background; layers with the shape picker;
                // images; and versions. All four render only while _toolsOpen is true, so their
                // inputs keep no DOM state across a close.
                if (_toolsOpen)
                {
                    builder.OpenElement(160, "aside");
                    builder.AddAttribute(161, "class", "cover-studio__dock cover-studio__dock--tools");
                    builder.AddAttribute(162, "data-testid", "cover-designer-dock-tools");

                    builder.OpenElement(163, "section");
                    builder.AddAttribute(164, "class", "cover-designer__panel");
                    builder.AddAttribute(165, "data-testid", "cover-designer-background-panel");
                    builder.OpenElement(166, "h2");
                    builder.AddAttribute(167, "class", "cover-designer__panel-title");
                    builder.AddContent(168, L["CoverDesigner_BackgroundPanel"].Value);
                    builder.CloseElement();
                    // One radio is rendered per entry of AllBackgroundKinds, in that sequence's
                    // order. If _bgKind holds a kind missing from the sequence, no radio is
                    // checked, and that kind cannot be chosen here.
                    foreach (CoverBackgroundKind kind in AllBackgroundKinds)
                    {
                        // k pins the current kind for the lambda below. The foreach variable is
                        // already fresh per iteration in current C#, so this copy only matches the
                        // pattern of the for-loops, where a copy is required.
                        var k = kind;
                        builder.OpenElement(169, "label");
                        builder.AddAttribute(170, "class", "cover-designer__check");
                        builder.OpenElement(171, "input");
                        builder.AddAttribute(172, "type", "radio");
                        // All the radios share the name cover-designer-bg, so the browser keeps at
                        // most one checked. checked is still set from _bgKind on each render, so
                        // after a handler runs the rendered state comes from _bgKind.
                        builder.AddAttribute(173, "name", "cover-designer-bg");
                        builder.AddAttribute(174, "checked", _bgKind == k);
                        builder.AddAttribute(175, "data-testid", $"cover-designer-bg-{k}");
                        // A radio's change event fires only for the radio that becomes checked,
                        // not for the one losing its check. SetBackgroundKind therefore receives
                        // just the new kind, and the event args are ignored.
                        builder.AddAttribute(176, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SetBackgroundKind(k)));
                        builder.CloseElement();
                        builder.AddMarkupContent(177, "\r\n                                    ");
                        // The key is composed from the enum name: kind Gradient gives
                        // CoverDesigner_Bg_Gradient. Renaming an enum member therefore changes
                        // this key, the data-testid above and the value passed to the handler.
                        builder.AddContent(178, L[$"CoverDesigner_Bg_{k}"].Value);
                        builder.CloseElement();
                    }
                    // Exactly one editor follows the radios, chosen by _bgKind: the colour picker,
                    // the gradient editor, the upload field, the inherited-cover hint, or the
                    // generation controls. A kind that matches none of these branches shows only
                    // the radios.
                    if (_bgKind == CoverBackgroundKind.Color)
                    {
                        builder.OpenElement(179, "div");
                        builder.AddAttribute(180, "class", "cover-designer__field");
                        builder.OpenElement(181, "label");
                        builder.AddAttribute(182, "class", "cover-designer__field-label");
                        builder.AddAttribute(183, "for", "cover-designer-bg-color");
                        builder.AddContent(184, L["CoverDesigner_Bg_ColourLabel"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(185, "\r\n                                    ");
                        builder.OpenElement(186, "input");
                        builder.AddAttribute(187, "id", "cover-designer-bg-color");
                        builder.AddAttribute(188, "type", "color");
                        // A color input accepts only a #rrggbb value. Under HTML's sanitizing
                        // rules any other string, such as an empty one or a colour name, is
                        // replaced by #000000, so the picker shows black rather than failing.
                        builder.AddAttribute(189, "value", _bgColor);
                        builder.AddAttribute(190, "data-testid", "cover-designer-bg-colour");
                        // Colour pickers report through onchange, which fires when the user
                        // commits a colour, not at each move inside the picker.
                        // e.Value?.ToString() hands the setter null if no value arrived with the
                        // event.
                        builder.AddAttribute(191, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetBackgroundColour(e.Value?.ToString())));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (_bgKind == CoverBackgroundKind.Gradient)
                    {
                        builder.OpenElement(192, "div");
                        builder.AddAttribute(193, "class", "cover-designer__field");
                        builder.OpenElement(194, "label");
                        builder.AddAttribute(195, "class", "cover-designer__field-label");
                        builder.AddAttribute(196, "for", "cover-designer-bg-gradient-type");
                        builder.AddContent(197, L["CoverDesigner_GradientType"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(198, "\r\n                                    ");
                        builder.OpenElement(199, "select");
                        builder.AddAttribute(200, "id", "cover-designer-bg-gradient-type");
                        builder.AddAttribute(201, "class", "os-input");
                        builder.AddAttribute(202, "data-testid", "cover-designer-bg-gradient-type");
                        // The select's value and each option's value come from the same
                        // CoverGradientType values, each written as text. This lets the browser
                        // match the current type to its option.
                        builder.AddAttribute(203, "value", _bgGradientType);
                        builder.AddAttribute(204, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetBgGradientType(e.Value?.ToString())));
                        builder.OpenElement(205, "option");
                        builder.AddAttribute(206, "value", CoverGradientType.Linear);
                        builder.AddContent(207, L["CoverDesigner_GradientType_Linear"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(208, "\r\n                                        ");
                        builder.OpenElement(209, "option");
                        builder.AddAttribute(210, "value", CoverGradientType.Radial);
                        builder.AddContent(211, L["CoverDesigner_GradientType_Radial"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        // The angle slider exists only for linear gradients. Choosing radial
                        // removes the slider from the page, and this render does not write
                        // _bgGradientAngle.
                        if (_bgGradientType == CoverGradientType.Linear)
                        {
                            builder.OpenElement(212, "div");
                            builder.AddAttribute(213, "class", "cover-designer__field");
                            builder.OpenElement(214, "label");
                            builder.AddAttribute(215, "class", "cover-designer__field-label");
                            builder.AddAttribute(216, "for", "cover-designer-bg-gradient-angle");
                            builder.AddContent(217, L["CoverDesigner_GradientAngle"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(218, "\r\n                                        ");
                            builder.OpenElement(219, "input");
                            builder.AddAttribute(220, "id", "cover-designer-bg-gradient-angle");
                            builder.AddAttribute(221, "type", "range");
                            builder.AddAttribute(222, "min", "0");
                            builder.AddAttribute(223, "max", "359");
                            builder.AddAttribute(224, "step", "1");
                            builder.AddAttribute(225, "data-testid", "cover-designer-bg-gradient-angle");
                            // The slider works in whole degrees from 0 to 359. The angle goes
                            // through Math.Round, which by default rounds halves to the even
                            // neighbour: 44.5 shows as 44 and 45.5 as 46.
                            builder.AddAttribute(226, "value", (int)Math.Round(_bgGradientAngle));
                            // oninput fires at every step of a drag, so SetBgGradientAngle
                            // receives a stream of string values while the thumb moves, not just
                            // the final one.
                            builder.AddAttribute(227, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetBgGradientAngle(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.OpenElement(228, "div");
                        builder.AddAttribute(229, "class", "cover-designer__field");
                        builder.AddAttribute(230, "data-testid", "cover-designer-bg-gradient-stops");
                        builder.OpenElement(231, "span");
                        builder.AddAttribute(232, "class", "cover-designer__field-label");
                        builder.AddContent(233, L["CoverDesigner_GradientStops"].Value);
                        builder.CloseElement();
                        for (int gi = 0; gi < _bgGradientStops.Count; gi++)
                        {
                            // stopIndex copies gi because a for-loop variable is a single variable
                            // shared by all iterations. Without the copy, every lambda would read
                            // its final value, which equals _bgGradientStops.Count. With three
                            // stops that is 3, an index past the end.
                            int stopIndex = gi;
                            var stop = _bgGradientStops[stopIndex];
                            builder.OpenElement(234, "div");
                            builder.AddAttribute(235, "class", "cover-designer__gradient-stop");
                            builder.OpenElement(236, "input");
                            builder.AddAttribute(237, "type", "color");
                            builder.AddAttribute(238, "value", stop.Color);
                            builder.AddAttribute(239, "data-testid", $"cover-designer-bg-gradient-stop-colour-{stopIndex}");
                            builder.AddAttribute(240, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetBgGradientStopColour(stopIndex, e.Value?.ToString())));
                            builder.CloseElement();
                            builder.AddMarkupContent(241, "\r\n                                            ");
                            builder.OpenElement(242, "input");
                            builder.AddAttribute(243, "type", "range");
                            builder.AddAttribute(244, "min", "0");
                            builder.AddAttribute(245, "max", "100");
                            builder.AddAttribute(246, "step", "1");
                            // Stop positions are fractions shown on a 0–100 slider. Pos 0.375
                            // becomes Math.Round(37.5) = 38, and Pos 0.125 becomes
                            // Math.Round(12.5) = 12, because halves round to the even neighbour.
                            builder.AddAttribute(247, "value", (int)Math.Round(stop.Pos * 100d));
                            builder.AddAttribute(248, "data-testid", $"cover-designer-bg-gradient-stop-pos-{stopIndex}");
                            builder.AddAttribute(249, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetBgGradientStopPos(stopIndex, e.Value?.ToString())));
                            builder.CloseElement();
                            builder.AddMarkupContent(250, "\r\n                                            ");
                            builder.OpenElement(251, "button");
                            builder.AddAttribute(252, "class", "os-btn os-btn-ghost os-btn-sm");
                            builder.AddAttribute(253, "type", "button");
                            // Remove is disabled once the count is at or below MinGradientStops,
                            // so the editor never offers to drop under the minimum. The add button
                            // below is disabled at or above MaxGradientStops in the same way.
                            builder.AddAttribute(254, "disabled", _bgGradientStops.Count <= MinGradientStops);
                            builder.AddAttribute(255, "aria-label", L["CoverDesigner_GradientStopRemove"].Value);
                            builder.AddAttribute(256, "data-testid", $"cover-designer-bg-gradient-stop-remove-{stopIndex}");
                            // Each row's controls carry its stopIndex, and the rows are not keyed,
                            // so the next render rebuilds every handler with shifted indices. For
                            // example, removing stop 0 of [a, b, c] makes b row 0, and b's
                            // controls then act on index 0.
                            builder.AddAttribute(257, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveBgGradientStop(stopIndex)));
                            builder.AddMarkupContent(258, "✕");
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.OpenElement(259, "button");
                        builder.AddAttribute(260, "class", "os-btn os-btn-outline os-btn-sm");
                        builder.AddAttribute(261, "type", "button");
                        builder.AddAttribute(262, "disabled", _bgGradientStops.Count >= MaxGradientStops);
                        builder.AddAttribute(263, "data-testid", "cover-designer-bg-gradient-stop-add");
                        builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBgGradientStop));
                        builder.AddContent(265, L["CoverDesigner_GradientStopAdd"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (_bgKind == CoverBackgroundKind.Upload)
                    {
                        builder.OpenElement(266, "div");
                        builder.AddAttribute(267, "class", "cover-designer__field");
                        builder.OpenComponent<InputFile>(268);
                        builder.AddComponentParameter(269, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleBackgroundUploadAsync));
                        // accept only filters what the file picker offers. A user can still pick
                        // another file type, so accept alone does not guarantee the type of the
                        // file reaching HandleBackgroundUploadAsync. The input is disabled while
                        // _uploading is true.
                        builder.AddComponentParameter(270, "accept", ".png,.jpg,.jpeg,.webp");
                        builder.AddComponentParameter(271, "disabled", _uploading);
                        builder.AddComponentParameter(272, "data-testid", "cover-designer-bg-upload-input");
                        builder.CloseComponent();
                        builder.AddMarkupContent(273, "\r\n                                    ");
                        builder.OpenElement(274, "p");
                        builder.AddAttribute(275, "class", "cover-designer__hint");
                        builder.AddContent(276, L["CoverDesigner_Bg_UploadHint"].Value);
                        builder.CloseElement();
                        // The upload error paragraph appears whenever _uploadError is non-null.
                        // role=alert makes it announced at once.
                        if (_uploadError is not null)
                        {
                            builder.OpenElement(277, "p");
                            builder.AddAttribute(278, "class", "cover-designer__hint");
                            builder.AddAttribute(279, "role", "alert");
                            builder.AddContent(280, _uploadError);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else if (_bgKind == CoverBackgroundKind.Inherited)
                    {
                        builder.OpenElement(281, "p");
                        builder.AddAttribute(282, "class", "cover-designer__hint");
                        // The inherited kind has no inputs, only a hint: the no-cover text when
                        // HasInheritableCurrentCover is false, and the keep-current text
                        // otherwise.
                        builder.AddContent(283, !HasInheritableCurrentCover ? L["CoverDesigner_Bg_NoCurrentCover"].Value : L["CoverDesigner_Bg_KeepHint"].Value);
                        builder.CloseElement();
                    }
                    else if (_bgKind == CoverBackgroundKind.Generated)
                    {
                        builder.OpenElement(284, "label");
                        builder.AddAttribute(285, "class", "cover-designer__check");
                        builder.OpenElement(286, "input");
                        builder.AddAttribute(287, "type", "checkbox");
                        builder.AddAttribute(288, "checked", _promptUseCategory);
                        builder.AddAttribute(289, "data-testid", "cover-designer-prompt-category");
                        // Blazor delivers a checkbox's change value as a boxed bool, so the
                        // unboxing cast matches, and a null value is treated as false. Every
                        // checkbox in this method uses the same cast pattern.
                        builder.AddAttribute(290, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetUseCategory((bool)(e.Value ?? false))));
                        builder.CloseElement();
                        builder.AddMarkupContent(291, "\r\n                                    ");
                        builder.AddContent(292, L["CoverDesigner_Bg_UseCategoryStyle"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(293, "\r\n                                ");
                        builder.OpenElement(294, "label");
                        builder.AddAttribute(295, "class", "cover-designer__check");
                        builder.OpenElement(296, "input");
                        builder.AddAttribute(297, "type", "checkbox");
                        builder.AddAttribute(298, "checked", _promptUseDescription);
                        builder.AddAttribute(299, "data-testid", "cover-designer-prompt-description");
                        builder.AddAttribute(300, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetUseDescription((bool)(e.Value ?? false))));
                        builder.CloseElement();
                        builder.AddMarkupContent(301, "\r\n                                    ");
                        builder.AddContent(302, L["CoverDesigner_Bg_UseDescription"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(303, "\r\n                                ");
                        builder.OpenElement(304, "div");
                        builder.AddAttribute(305, "class", "cover-designer__field");
                        builder.OpenElement(306, "label");
                        builder.AddAttribute(307, "class", "cover-designer__field-label");
                        builder.AddAttribute(308, "for", "cover-designer-prompt");
                        builder.AddContent(309, L["CoverDesigner_Bg_CustomPrompt"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(310, "\r\n                                    ");
                        builder.OpenElement(311, "input");
                        builder.AddAttribute(312, "id", "cover-designer-prompt");
                        builder.AddAttribute(313, "type", "text");
                        builder.AddAttribute(314, "class", "os-input");
                        // maxlength=300 limits only what the browser lets the user type or paste.
                        // A longer _promptCustom set from code would still be shown in full. The
                        // field is disabled while _generating is true.
                        builder.AddAttribute(315, "maxlength", "300");
                        builder.AddAttribute(316, "value", _promptCustom);
                        builder.AddAttribute(317, "disabled", _generating);
                        builder.AddAttribute(318, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetCustomPrompt(e.Value?.ToString())));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(319, "p");
                        builder.OpenElement(320, "span");
                        builder.AddAttribute(321, "class", "cover-designer__pill");
                        builder.AddAttribute(322, "data-testid", "cover-designer-rounds");
                        // The pill shows the formatted count while _roundsRemaining is positive,
                        // and the no-rounds text otherwise, including for negative values. The
                        // count is formatted with the current culture.
                        builder.AddContent(323, _roundsRemaining > 0 ? string.Format(CultureInfo.CurrentCulture, L["CoverDesigner_Bg_RoundsLeft"].Value, _roundsRemaining) : L["CoverDesigner_Bg_NoRoundsLeft"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(324, "button");
                        builder.AddAttribute(325, "class", "os-btn os-btn-primary os-btn-sm");
                        builder.AddAttribute(326, "type", "button");
                        builder.AddAttribute(327, "data-testid", "cover-designer-generate");
                        // This button and the overlay button in the images panel share _generating
                        // and _roundsRemaining. A run of either one disables both, and zero rounds
                        // left disables both. This button passes false to GenerateAsync; the
                        // overlay button passes true.
                        builder.AddAttribute(328, "disabled", _generating || _roundsRemaining <= 0);
                        builder.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GenerateAsync(false)));
                        builder.AddContent(330, _generating ? L["CoverDesigner_Bg_Generating"].Value : L["CoverDesigner_Bg_GenerateButton"].Value);
                        builder.CloseElement();
                        if (_candidates.Count == 0)
                        {
                            builder.OpenElement(331, "p");
                            builder.AddAttribute(332, "class", "cover-designer__hint");
                            builder.AddContent(333, L["CoverDesigner_Bg_NoCandidates"].Value);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(334, "div");
                            builder.AddAttribute(335, "class", "cover-designer__thumbs");
                            // Only the three candidates with the highest Round are shown, newest
                            // first: rounds 1 to 5 show as 5, 4, 3. OrderByDescending is stable,
                            // so candidates that share a round keep their list order.
                            foreach (var candidate in _candidates.OrderByDescending(c => c.Round).Take(3))
                            {
                                // The blob name is derived once per candidate, and both buttons'
                                // lambdas capture it. It is declared inside the loop body, so each
                                // candidate's lambdas see their own value.
                                string? blob = BlobNameFromUrl(candidate.BlobUrl);
                                builder.OpenElement(336, "div");
                                // A thumbnail gets is-selected when its blob name equals
                                // _bgBlobName. The comparison is plain string equality, so a null
                                // name from BlobNameFromUrl also matches a null _bgBlobName.
                                builder.AddAttribute(337, "class", "cover-designer__thumb " + (_bgBlobName == blob ? "is-selected" : ""));
                                builder.OpenElement(338, "img");
                                // The image source resolves the candidate's full BlobUrl through
                                // MediaUrlResolver. Selection and the two actions use only the
                                // extracted blob name.
                                builder.AddAttribute(339, "src", MediaUrlResolver.Resolve(candidate.BlobUrl));
                                builder.AddAttribute(340, "alt", "");
                                builder.AddAttribute(341, "loading", "lazy");
                                builder.CloseElement();
                                builder.AddMarkupContent(342, "\r\n                                                ");
                                builder.OpenElement(343, "button");
                                builder.AddAttribute(344, "class", "os-btn os-btn-outline os-btn-sm");
                                builder.AddAttribute(345, "type", "button");
                                builder.AddAttribute(346, "data-testid", $"cover-designer-candidate-{candidate.Id}");
                                // Use this passes the blob name to UseCandidate, and the next
                                // button passes it to UseCandidateAsImageLayer instead. The name
                                // is nullable, so either handler can receive null when
                                // BlobNameFromUrl yields none.
                                builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UseCandidate(blob)));
                                builder.AddContent(348, L["CoverDesigner_Bg_UseThis"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(349, "\r\n                                                ");
                                builder.OpenElement(350, "button");
                                builder.AddAttribute(351, "class", "os-btn os-btn-outline os-btn-sm");
                                builder.AddAttribute(352, "type", "button");
                                builder.AddAttribute(353, "data-testid", $"cover-designer-candidate-{candidate.Id}-as-image");
                                // Adding a candidate as an image layer is disabled at 8 image
                                // layers in total or at 3 generated ones, whichever comes first.
                                // For example, 2 uploaded plus 3 generated layers already turns
                                // the button off, as do 8 uploaded and none generated.
                                builder.AddAttribute(354, "disabled", ImageLayerCount >= 8 || GeneratedImageLayerCount >= 3);
                                builder.AddAttribute(355, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UseCandidateAsImageLayer(blob)));
                                builder.AddContent(356, L["CoverDesigner_Bg_UseAsImageLayer"].Value);
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(357, "\r\n\r\n                        ");

                    // The layer panel lists _layers, then offers the add-layer button and the
                    // shape picker. All of these add actions are gated by the same MaxLayers test.
                    builder.OpenElement(358, "section");
                    builder.AddAttribute(359, "class", "cover-designer__panel");
                    builder.AddAttribute(360, "data-testid", "cover-designer-layer-panel");
                    builder.OpenElement(361, "h2");
                    builder.AddAttribute(362, "class", "cover-designer__panel-title");
                    builder.AddContent(363, L["CoverDesigner_LayerPanel"].Value);
                    builder.CloseElement();
                    // The empty hint shows when there are no layers. The loop below then runs zero
                    // times, so the add button follows directly.
                    if (_layers.Count == 0)
                    {
                        builder.OpenElement(364, "p");
                        builder.AddAttribute(365, "class", "cover-designer__hint");
                        builder.AddContent(366, L["CoverDesigner_NoLayers"].Value);
                        builder.CloseElement();
                    }
                    // The list runs from the last index down to 0, so the layer emitted last on
                    // the canvas is listed first. For [A, B, C] the rows read C, B, A, while
                    // data-testid and every handler use the layer's real index.
                    for (int position = _layers.Count - 1; position >= 0; position--)
                    {
                        // index copies position for the same reason as stopIndex. The for variable
                        // ends at -1, so without the copy every row's lambdas would call
                        // Select(-1), RemoveLayer(-1), and so on.
                        int index = position;
                        var layer = _layers[index];
                        builder.OpenElement(367, "div");
                        // Row classes join two optional states with spaces. A row can be both
                        // is-selected and is-dragging when it is the selected layer and also the
                        // drag source.
                        builder.AddAttribute(368, "class", "cover-designer__layer-row " + (_selected == index ? "is-selected" : "") + " " + (_dragSourceIndex == index ? "is-dragging" : ""));
                        builder.AddAttribute(369, "data-testid", $"cover-designer-layer-row-{index}");
                        builder.AddAttribute(370, "draggable", "true");
                        // A drag starts on the row, which is draggable, and records its source
                        // through BeginLayerDrag(index). The row where it lands passes its own
                        // index as the target to DropLayerDrag. EndLayerDrag runs when the drag
                        // ends on the source, whether or not a drop happened.
                        builder.AddAttribute(371, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => BeginLayerDrag(index)));
                        // Preventing the default action of dragover is what makes a row a valid
                        // drop target in HTML drag and drop. Without it the browser never fires
                        // drop on the rows, and dragging would not reach DropLayerDrag.
                        builder.AddEventPreventDefaultAttribute(372, "ondragover", true);
                        builder.AddAttribute(373, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => DropLayerDrag(index)));
                        // The drop's default action is prevented too, so the browser does not run
                        // its own action for the dropped data, such as opening it, alongside
                        // DropLayerDrag.
                        builder.AddEventPreventDefaultAttribute(374, "ondrop", true);
                        builder.AddAttribute(375, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, EndLayerDrag));
                        // Clicking anywhere on the row selects that layer. The controls inside the
                        // row stop their clicks from bubbling, so using them does not also run
                        // this Select.
                        builder.AddAttribute(376, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(index)));
                        builder.AddMarkupContent(377, "<span class=\"cover-designer__layer-drag-handle\" aria-hidden=\"true\">⠿</span>");
                        // The thumbnail follows the layer type. Image layers show their blob, or
                        // an empty placeholder when ImageBlobName is null or empty. Shapes show a
                        // swatch styled by ShapeFillStyle. Every other type is treated as text.
                        if (layer.Type == LayerEditType.Image)
                        {
                            if (!string.IsNullOrEmpty(layer.ImageBlobName))
                            {
                                builder.OpenElement(378, "img");
                                builder.AddAttribute(379, "class", "cover-designer__layer-thumb");
                                builder.AddAttribute(380, "data-layer-kind", "image");
                                // Layer images are addressed as /media/covers/ plus the blob name,
                                // passed through MediaUrlResolver. The image element on the canvas
                                // builds the same path.
                                builder.AddAttribute(381, "src", MediaUrlResolver.Resolve("/media/covers/" + layer.ImageBlobName));
                                builder.AddAttribute(382, "alt", "");
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.AddMarkupContent(383, "<span class=\"cover-designer__layer-thumb cover-designer__layer-thumb--image\" data-layer-kind=\"image\" aria-hidden=\"true\"></span>");
                            }
                        }
                        else if (layer.Type == LayerEditType.Shape)
                        {
                            builder.OpenElement(384, "span");
                            builder.AddAttribute(385, "class", "cover-designer__layer-thumb cover-designer__layer-thumb--shape");
                            builder.AddAttribute(386, "data-layer-kind", "shape");
                            builder.AddAttribute(387, "style", ShapeFillStyle(layer));
                            builder.AddAttribute(388, "aria-hidden", "true");
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(389, "span");
                            builder.AddAttribute(390, "class", "cover-designer__layer-thumb cover-designer__layer-thumb--text");
                            builder.AddAttribute(391, "data-layer-kind", "text");
                            // The text thumbnail shows Aa in the layer's colour. Color is placed
                            // into the style string as it is, so #ff0000 gives color:#ff0000;.
                            builder.AddAttribute(392, "style", "color:" + layer.Color + ";");
                            builder.AddAttribute(393, "aria-hidden", "true");
                            builder.AddContent(394, "Aa");
                            builder.CloseElement();
                        }
                        builder.OpenElement(395, "input");
                        builder.AddAttribute(396, "class", "cover-designer__layer-name");
                        builder.AddAttribute(397, "type", "text");
                        builder.AddAttribute(398, "data-testid", $"cover-designer-layer-name-{index}");
                        builder.AddAttribute(399, "aria-label", L["CoverDesigner_LayerName"].Value);
                        // The placeholder comes from LayerName(layer) and the value from
                        // layer.Name. A layer with an empty name therefore shows the LayerName
                        // text as placeholder while the field itself stays empty.
                        builder.AddAttribute(400, "placeholder", LayerName(layer));
                        builder.AddAttribute(401, "value", layer.Name);
                        // Focusing the name field selects its layer, which also covers focus
                        // reached by keyboard. The click stop below keeps a mouse click in the
                        // field from running the row's Select a second time.
                        builder.AddAttribute(402, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => Select(index)));
                        builder.AddEventStopPropagationAttribute(403, "onclick", true);
                        // SetLayerName runs on every keystroke, with the row's index, not only on
                        // blur. e.Value?.ToString() hands it null if no value came with the event.
                        builder.AddAttribute(404, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetLayerName(index, e.Value?.ToString())));
                        builder.CloseElement();
                        builder.AddMarkupContent(405, "\r\n\r\n                                    ");
                        builder.OpenElement(406, "span");
                        builder.AddAttribute(407, "class", "cover-designer__layer-actions");
                        builder.OpenElement(408, "button");
                        builder.AddAttribute(409, "class", "os-btn os-btn-ghost os-btn-sm");
                        builder.AddAttribute(410, "type", "button");
                        // The visibility button reports aria-pressed=true while the layer is
                        // hidden, and its glyph and label flip with layer.Hidden. Like the other
                        // row buttons, it stops its click from bubbling, so it does not select the
                        // row.
                        builder.AddAttribute(411, "aria-label", layer.Hidden ? L["CoverDesigner_ShowLayer"].Value : L["CoverDesigner_HideLayer"].Value);
                        builder.AddAttribute(412, "aria-pressed", layer.Hidden ? "true" : "false");
                        builder.AddAttribute(413, "data-testid", $"cover-designer-layer-visibility-{index}");
                        builder.AddAttribute(414, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleLayerHidden(index)));
                        builder.AddEventStopPropagationAttribute(415, "onclick", true);
                        builder.AddContent(416, layer.Hidden ? "◌" : "●");
                        builder.CloseElement();
                        builder.AddMarkupContent(417, "\r\n                                        ");
                        builder.OpenElement(418, "button");
                        builder.AddAttribute(419, "class", "os-btn os-btn-ghost os-btn-sm");
                        builder.AddAttribute(420, "type", "button");
                        // The lock button follows the same pattern, driven by layer.Locked. The
                        // list does not disable any of its own controls for a locked layer, so
                        // rename, duplicate, move and remove remain available.
                        builder.AddAttribute(421, "aria-label", layer.Locked ? L["CoverDesigner_UnlockLayer"].Value : L["CoverDesigner_LockLayer"].Value);
                        builder.AddAttribute(422, "aria-pressed", layer.Locked ? "true" : "false");
                        builder.AddAttribute(423, "data-testid", $"cover-designer-layer-lock-{index}");
                        builder.AddAttribute(424, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleLayerLocked(index)));
                        builder.AddEventStopPropagationAttribute(425, "onclick", true);
                        builder.AddContent(426, layer.Locked ? "🔒" : "🔓");
                        builder.CloseElement();
                        builder.AddMarkupContent(427, "\r\n                                        ");
                        builder.OpenElement(428, "button");
                        builder.AddAttribute(429, "class", "os-btn os-btn-ghost os-btn-sm");
                        builder.AddAttribute(430, "type", "button");
                        builder.AddAttribute(431, "aria-label", L["CoverDesigner_DuplicateLayer"].Value);
                        builder.AddAttribute(432, "data-testid", $"cover-designer-duplicate-layer-{index}");
                        // Duplicate is disabled once _layers.Count reaches MaxLayers. The
                        // add-layer and shape buttons use the same test, so nothing in this panel
                        // offers a layer beyond the cap.
                        builder.AddAttribute(433, "disabled", _layers.Count >= MaxLayers);
                        builder.AddAttribute(434, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateLayer(index)));
                        builder.AddEventStopPropagationAttribute(435, "onclick", true);
                        builder.AddMarkupContent(436, "⧉");
                        builder.CloseElement();
                        builder.AddMarkupContent(437, "\r\n                                        ");
                        builder.OpenElement(438, "button");
                        builder.AddAttribute(439, "class", "os-btn os-btn-ghost os-btn-sm");
                        builder.AddAttribute(440, "type", "button");
                        builder.AddAttribute(441, "aria-label", L["CoverDesigner_MoveUp"].Value);
                        builder.AddAttribute(442, "data-testid", $"cover-designer-move-up-{index}");
                        // Moving up means toward a higher index, which is emitted later on the
                        // canvas: MoveLayer(index, +1). The last index cannot move up and index 0
                        // cannot move down. With three layers, row 2 has up disabled and row 0 has
                        // down disabled.
                        builder.AddAttribute(443, "disabled", index == _layers.Count - 1);
                        builder.AddAttribute(444, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveLayer(index, +1)));
                        builder.AddEventStopPropagationAttribute(445, "onclick", true);
                        builder.AddMarkupContent(446, "↑");
                        builder.CloseElement();
                        builder.AddMarkupContent(447, "\r\n                                        ");
                        builder.OpenElement(448, "button");
                        builder.AddAttribute(449, "class", "os-btn os-btn-ghost os-btn-sm");
                        builder.AddAttribute(450, "type", "button");
                        builder.AddAttribute(451, "aria-label", L["CoverDesigner_MoveDown"].Value);
                        builder.AddAttribute(452, "data-testid", $"cover-designer-move-down-{index}");
                        builder.AddAttribute(453, "disabled", index == 0);
                        builder.AddAttribute(454, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveLayer(index, -1)));
                        builder.AddEventStopPropagationAttribute(455, "onclick", true);
                        builder.AddMarkupContent(456, "↓");
                        builder.CloseElement();
                        builder.AddMarkupContent(457, "\r\n                                        ");
                        builder.OpenElement(458, "button");
                        builder.AddAttribute(459, "class", "os-btn os-btn-ghost os-btn-sm");
                        builder.AddAttribute(460, "type", "button");
                        builder.AddAttribute(461, "aria-label", L["CoverDesigner_RemoveLayer"].Value);
                        builder.AddAttribute(462, "data-testid", $"cover-designer-remove-layer-{index}");
                        // Remove has no disabled condition, so any layer can be removed from here,
                        // including the last one remaining.
                        builder.AddAttribute(463, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveLayer(index)));
                        builder.AddEventStopPropagationAttribute(464, "onclick", true);
                        builder.AddMarkupContent(465, "✕");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    // AddLayer is called without any type argument. Shape layers come from the
                    // shape picker below, and image layers from the images panel.
                    builder.OpenElement(466, "button");
                    builder.AddAttribute(467, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(468, "type", "button");
                    builder.AddAttribute(469, "data-testid", "cover-designer-add-layer");
                    builder.AddAttribute(470, "disabled", _layers.Count >= MaxLayers);
                    builder.AddAttribute(471, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddLayer));
                    builder.AddContent(472, L["CoverDesigner_AddLayer"].Value);
                    builder.CloseElement();
                    // The cap hint appears once the list is full. It formats MaxLayers into its
                    // text using the current culture.
                    if (_layers.Count >= MaxLayers)
                    {
                        builder.OpenElement(473, "p");
                        builder.AddAttribute(474, "class", "cover-designer__hint");
                        builder.AddAttribute(475, "data-testid", "cover-designer-layer-cap");
                        builder.AddContent(476, string.Format(CultureInfo.CurrentCulture, L["CoverDesigner_LayerCapHint"].Value, MaxLayers));
                        builder.CloseElement();
                    }
                    builder.OpenElement(477, "h3");
                    builder.AddAttribute(478, "class", "cover-designer__panel-title");
                    builder.AddContent(479, L["CoverDesigner_ShapesTitle"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(480, "\r\n                            ");
                    builder.OpenElement(481, "div");
                    builder.AddAttribute(482, "class", "cover-designer__shape-picker");
                    builder.AddAttribute(483, "data-testid", "cover-designer-shape-picker");
                    // One button is rendered per AllShapeKinds entry, each capturing its kind
                    // through k. The title and the label use the same per-kind key: Star gives
                    // CoverDesigner_Shape_Star.
                    foreach (CoverShapeKind kind in AllShapeKinds)
                    {
                        var k = kind;
                        builder.OpenElement(484, "button");
                        builder.AddAttribute(485, "class", "os-btn os-btn-outline os-btn-sm");
                        builder.AddAttribute(486, "type", "button");
                        builder.AddAttribute(487, "data-testid", $"cover-designer-add-shape-{k}");
                        builder.AddAttribute(488, "disabled", _layers.Count >= MaxLayers);
                        builder.AddAttribute(489, "title", L[$"CoverDesigner_Shape_{k}"].Value);
                        builder.AddAttribute(490, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddShape(k)));
                        builder.AddContent(491, L[$"CoverDesigner_Shape_{k}"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(492, "\r\n\r\n                        ");

                    // The images panel offers two ways to add an image layer: uploading a file
                    // through AddImageAsync, or generating an overlay through GenerateAsync(true).
                    builder.OpenElement(493, "section");
                    builder.AddAttribute(494, "class", "cover-designer__panel");
                    builder.AddAttribute(495, "data-testid", "cover-designer-images-panel");
                    builder.OpenElement(496, "h2");
                    builder.AddAttribute(497, "class", "cover-designer__panel-title");
                    builder.AddContent(498, L["CoverDesigner_ImagesTitle"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(499, "\r\n\r\n                            ");
                    builder.OpenElement(500, "div");
                    builder.AddAttribute(501, "class", "cover-designer__field");
                    builder.OpenComponent<InputFile>(502);
                    builder.AddComponentParameter(503, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, AddImageAsync));
                    builder.AddComponentParameter(504, "accept", ".png,.jpg,.jpeg,.webp");
                    // Adding an image is blocked while an earlier image upload is running
                    // (_uploadingImage) or once 8 image layers exist. The value 8 is written
                    // directly here, in the cap hint and in the candidate buttons.
                    builder.AddComponentParameter(505, "disabled", _uploadingImage || ImageLayerCount >= 8);
                    builder.AddComponentParameter(506, "data-testid", "cover-designer-add-image");
                    builder.CloseComponent();
                    builder.AddMarkupContent(507, "\r\n                                ");
                    builder.OpenElement(508, "p");
                    builder.AddAttribute(509, "class", "cover-designer__hint");
                    builder.AddContent(510, L["CoverDesigner_AddImageHint"].Value);
                    builder.CloseElement();
                    if (_imageUploadError is not null)
                    {
                        builder.OpenElement(511, "p");
                        builder.AddAttribute(512, "class", "cover-designer__hint");
                        builder.AddAttribute(513, "role", "alert");
                        builder.AddAttribute(514, "data-testid", "cover-designer-add-image-error");
                        builder.AddContent(515, _imageUploadError);
                        builder.CloseElement();
                    }
                    if (ImageLayerCount >= 8)
                    {
                        builder.OpenElement(516, "p");
                        builder.AddAttribute(517, "class", "cover-designer__hint");
                        builder.AddAttribute(518, "data-testid", "cover-designer-image-cap");
                        builder.AddContent(519, string.Format(CultureInfo.CurrentCulture, L["CoverDesigner_ImageCapHint"].Value, 8));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(520, "\r\n\r\n                            ");
                    // The overlay button runs GenerateAsync(true). It shares its disabled rule and
                    // its generating label with the background generate button.
                    builder.OpenElement(521, "button");
                    builder.AddAttribute(522, "class", "os-btn os-btn-outline os-btn-sm");
                    builder.AddAttribute(523, "type", "button");
                    builder.AddAttribute(524, "data-testid", "cover-designer-generate-overlay");
                    builder.AddAttribute(525, "disabled", _generating || _roundsRemaining <= 0);
                    builder.AddAttribute(526, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GenerateAsync(true)));
                    builder.AddContent(527, _generating ? L["CoverDesigner_Bg_Generating"].Value : L["CoverDesigner_GenerateOverlayButton"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(528, "\r\n                            ");
                    builder.OpenElement(529, "p");
                    builder.AddAttribute(530, "class", "cover-designer__hint");
                    builder.AddContent(531, L["CoverDesigner_GenerateOverlayHint"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(532, "\r\n\r\n                        ");

                    // Versions lists every entry of _revisions in list order. Each entry has a
                    // thumbnail, or an empty placeholder when CoverUrl is null, and a restore
                    // button.
                    builder.OpenElement(533, "section");
                    builder.AddAttribute(534, "class", "cover-designer__panel");
                    builder.AddAttribute(535, "data-testid", "cover-designer-versions-panel");
                    builder.OpenElement(536, "h2");
                    builder.AddAttribute(537, "class", "cover-designer__panel-title");
                    builder.AddContent(538, L["CoverDesigner_Versions"].Value);
                    builder.CloseElement();
                    if (_revisions.Count == 0)
                    {
                        builder.OpenElement(539, "p");
                        builder.AddAttribute(540, "class", "cover-designer__hint");
                        builder.AddContent(541, L["CoverDesigner_NoVersions"].Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(542, "div");
                        builder.AddAttribute(543, "class", "cover-designer__versions");
                        foreach (var rev in _revisions)
                        {
                            builder.OpenElement(544, "div");
                            builder.AddAttribute(545, "class", "cover-designer__version");
                            if (rev.CoverUrl == null)
                            {
                                builder.AddMarkupContent(546, "<div class=\"cover-designer__version-placeholder\"></div>");
                            }
                            else
                            {
                                builder.OpenElement(547, "img");
                                builder.AddAttribute(548, "src", MediaUrlResolver.Resolve(rev.CoverUrl));
                                builder.AddAttribute(549, "alt", "");
                                builder.AddAttribute(550, "loading", "lazy");
                                builder.CloseElement();
                            }
                            builder.OpenElement(551, "button");
                            builder.AddAttribute(552, "class", "os-btn os-btn-outline os-btn-sm");
                            builder.AddAttribute(553, "type", "button");
                            builder.AddAttribute(554, "data-testid", $"cover-designer-restore-{rev.Id}");
                            // Every restore button is disabled while _restoring is true, so only
                            // one RestoreAsync can be started from here at a time. rev is the
                            // foreach variable and is fresh per iteration, so each lambda restores
                            // its own revision Id.
                            builder.AddAttribute(555, "disabled", _restoring);
                            builder.AddAttribute(556, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RestoreAsync(rev.Id)));
                            builder.AddContent(557, L["CoverDesigner_Restore"].Value);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The stage sits between the two docks and is always rendered once loaded. It
                // holds the canvas and, next to it, the preview-pending overlay.
                builder.OpenElement(558, "div");
                builder.AddAttribute(559, "class", "cover-studio__stage");
                builder.OpenElement(560, "div");
                // The canvas div has no pointer handlers in this code. Only key presses are routed
                // to C#, through HandleCanvasKeyDown.
                builder.AddAttribute(561, "class", "cover-designer__canvas");
                builder.AddAttribute(562, "data-testid", "cover-designer-canvas");
                // CanvasStyle supplies the canvas's inline style. tabindex=0 makes the div
                // focusable, so HandleCanvasKeyDown receives key presses once the canvas has
                // focus.
                builder.AddAttribute(563, "style", CanvasStyle);
                builder.AddAttribute(564, "tabindex", "0");
                builder.AddAttribute(565, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleCanvasKeyDown));
                // The element reference is assigned when this element is rendered, so _canvasRef
                // is unset before the first render that includes the canvas. The canvas exists
                // only while _loaded is true.
                builder.AddElementReferenceCapture(566, value => { _canvasRef = value; });
                // When a preview data URL exists, its image is emitted before any layer element.
                // Every layer element then also gets the is-baked class.
                if (_previewDataUrl != null)
                {
                    builder.OpenElement(567, "img");
                    builder.AddAttribute(568, "class", "cover-designer__preview");
                    builder.AddAttribute(569, "src", _previewDataUrl);
                    builder.AddAttribute(570, "alt", "");
                    builder.CloseElement();
                }
                // Layers are emitted in index order from 0 to Count-1, so later layers come later
                // in the DOM. This is the reverse of the list panel's order.
                for (int j = 0; j < _layers.Count; j++)
                {
                    int i = j;
                    var layer = _layers[i];
                    if (layer.Type == LayerEditType.Shape)
                    {
                        builder.OpenElement(571, "div");
                        // is-selected marks the layer at _selected, the same index the list rows
                        // test. The selected layer is therefore highlighted both in its row and on
                        // the canvas.
                        builder.AddAttribute(572, "class", "cover-designer__shape-layer " + (_selected == i ? "is-selected" : "") + " " + (_previewDataUrl != null ? "is-baked" : ""));
                        // Each shape element carries its index, id, kind, hidden flag and box
                        // geometry as data-layer-* attributes, with the geometry formatted by
                        // Fraction. Hidden layers are still emitted, flagged with
                        // data-layer-hidden=true. No C# handlers sit on layer elements, so these
                        // attributes and the handle spans are the per-layer hooks on the canvas.
                        builder.AddAttribute(573, "data-layer-index", i);
                        builder.AddAttribute(574, "data-layer-id", layer.Id);
                        builder.AddAttribute(575, "data-layer-kind", "shape");
                        builder.AddAttribute(576, "data-layer-hidden", layer.Hidden ? "true" : "false");
                        builder.AddAttribute(577, "data-layer-x", Fraction(layer.X));
                        builder.AddAttribute(578, "data-layer-y", Fraction(layer.Y));
                        builder.AddAttribute(579, "data-layer-width", Fraction(layer.W));
                        builder.AddAttribute(580, "data-layer-height", Fraction(layer.H));
                        builder.AddAttribute(581, "data-layer-rotation", Fraction(layer.Rotation));
                        builder.AddAttribute(582, "data-testid", "cover-designer-shape-layer");
                        // Shape and image layers both size their box through ShapeLayerBoxStyle.
                        // Both get the full AllResizeHandles set plus a rotate handle, so they
                        // carry the same handles.
                        builder.AddAttribute(583, "style", ShapeLayerBoxStyle(layer));
                        builder.OpenElement(584, "span");
                        builder.AddAttribute(585, "class", "cover-designer__shape-swatch");
                        builder.AddAttribute(586, "style", ShapeFillStyle(layer));
                        builder.CloseElement();
                        // One span is emitted per name in AllResizeHandles. A name n yields the
                        // class cover-designer__handle--n and data-layer-handle=n.
                        foreach (string handle in AllResizeHandles)
                        {
                            builder.OpenElement(587, "span");
                            builder.AddAttribute(588, "class", "cover-designer__handle cover-designer__handle--" + handle);
                            builder.AddAttribute(589, "data-layer-handle", handle);
                            builder.CloseElement();
                        }
                        // The rotate handle is marked by data-layer-rotate=true. It has an
                        // aria-label, but no role, no tabindex and no handler in this code.
                        builder.OpenElement(590, "span");
                        builder.AddAttribute(591, "class", "cover-designer__rotate-handle");
                        builder.AddAttribute(592, "data-layer-rotate", "true");
                        builder.AddAttribute(593, "aria-label", L["CoverDesigner_Rotate"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (layer.Type == LayerEditType.Image)
                    {
                        builder.OpenElement(594, "div");
                        builder.AddAttribute(595, "class", "cover-designer__image-layer " + (_selected == i ? "is-selected" : "") + " " + (_previewDataUrl != null ? "is-baked" : ""));
                        builder.AddAttribute(596, "data-layer-index", i);
                        builder.AddAttribute(597, "data-layer-id", layer.Id);
                        builder.AddAttribute(598, "data-layer-kind", "image");
                        builder.AddAttribute(599, "data-layer-hidden", layer.Hidden ? "true" : "false");
                        builder.AddAttribute(600, "data-layer-x", Fraction(layer.X));
                        builder.AddAttribute(601, "data-layer-y", Fraction(layer.Y));
                        builder.AddAttribute(602, "data-layer-width", Fraction(layer.W));
                        builder.AddAttribute(603, "data-layer-height", Fraction(layer.H));
                        builder.AddAttribute(604, "data-layer-rotation", Fraction(layer.Rotation));
                        builder.AddAttribute(605, "data-testid", "cover-designer-image-layer");
                        builder.AddAttribute(606, "style", ShapeLayerBoxStyle(layer));
                        // An image layer without a blob name still renders its box and handles,
                        // just with no img inside, so its frame remains on the canvas.
                        if (!string.IsNullOrEmpty(layer.ImageBlobName))
                        {
                            builder.OpenElement(607, "img");
                            builder.AddAttribute(608, "class", "cover-designer__image-layer-img");
                            // The inner img gets ImageLayerStyle while the outer box gets
                            // ShapeLayerBoxStyle, so styling of the image itself is kept apart
                            // from the layer's box.
                            builder.AddAttribute(609, "style", ImageLayerStyle(layer));
                            builder.AddAttribute(610, "src", MediaUrlResolver.Resolve("/media/covers/" + layer.ImageBlobName));
                            builder.AddAttribute(611, "alt", "");
                            builder.CloseElement();
                        }
                        foreach (string handle in AllResizeHandles)
                        {
                            builder.OpenElement(612, "span");
                            builder.AddAttribute(613, "class", "cover-designer__handle cover-designer__handle--" + handle);
                            builder.AddAttribute(614, "data-layer-handle", handle);
                            builder.CloseElement();
                        }
                        builder.OpenElement(615, "span");
                        builder.AddAttribute(616, "class", "cover-designer__rotate-handle");
                        builder.AddAttribute(617, "data-layer-rotate", "true");
                        builder.AddAttribute(618, "aria-label", L["CoverDesigner_Rotate"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        // Any layer that is neither Shape nor Image is drawn as a text layer. Its
                        // box uses LayerBoxStyle, its text span uses LayerTextStyle, and
                        // layer.Text is added as encoded text.
                        builder.OpenElement(619, "div");
                        builder.AddAttribute(620, "class", "cover-designer__layer " + (_selected == i ? "is-selected" : "") + " " + (_previewDataUrl != null ? "is-baked" : ""));
                        builder.AddAttribute(621, "data-layer-index", i);
                        builder.AddAttribute(622, "data-layer-id", layer.Id);
                        builder.AddAttribute(623, "data-layer-kind", "text");
                        builder.AddAttribute(624, "data-layer-hidden", layer.Hidden ? "true" : "false");
                        builder.AddAttribute(625, "data-layer-x", Fraction(layer.X));
                        builder.AddAttribute(626, "data-layer-y", Fraction(layer.Y));
                        builder.AddAttribute(627, "data-layer-width", Fraction(layer.W));
                        // Text layers expose data-layer-sizepct and write out no height or
                        // rotation. Only x, y and width describe their box here.
                        builder.AddAttribute(628, "data-layer-sizepct", Fraction(layer.SizePct));
                        builder.AddAttribute(629, "data-testid", "cover-designer-text-layer");
                        builder.AddAttribute(630, "style", LayerBoxStyle(layer));
                        builder.OpenElement(631, "span");
                        builder.AddAttribute(632, "class", "cover-designer__layer-text");
                        builder.AddAttribute(633, "style", LayerTextStyle(layer));
                        builder.AddContent(634, layer.Text);
                        builder.CloseElement();
                        // Text layers get only the TextResizeHandles set, and no rotate handle,
                        // unlike shapes and images.
                        foreach (string handle in TextResizeHandles)
                        {
                            builder.OpenElement(635, "span");
                            builder.AddAttribute(636, "class", "cover-designer__handle cover-designer__handle--" + handle);
                            builder.AddAttribute(637, "data-layer-handle", handle);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                // The guides div is the last child of the canvas, after all layers. It is emitted
                // empty, and this code never fills it.
                builder.AddMarkupContent(638, "<div class=\"cover-designer__guides\" data-testid=\"cover-designer-guides\" aria-hidden=\"true\"></div>");
                builder.CloseElement();
                // The preview-pending overlay is a sibling of the canvas inside the stage, not a
                // child, so it is not among the layer elements. It shows while _previewPending is
                // true and is announced politely.
                if (_previewPending)
                {
                    builder.OpenElement(639, "div");
                    builder.AddAttribute(640, "class", "cover-designer__pending");
                    builder.AddAttribute(641, "role", "status");
                    builder.AddAttribute(642, "aria-live", "polite");
                    builder.AddAttribute(643, "data-testid", "cover-designer-preview-pending");
                    builder.AddMarkupContent(644, "<span class=\"cover-designer__spinner\" aria-hidden=\"true\"></span>\r\n                                ");
                    builder.OpenElement(645, "span");
                    builder.AddAttribute(646, "class", "cover-designer__pending-copy");
                    builder.OpenElement(647, "span");
                    builder.AddAttribute(648, "class", "cover-designer__pending-title");
                    builder.AddContent(649, L["CoverDesigner_PreviewUpdating"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(650, "\r\n                                    ");
                    builder.OpenElement(651, "span");
                    builder.AddAttribute(652, "class", "cover-designer__pending-detail");
                    builder.AddContent(653, L["CoverDesigner_PreviewUpdatingDetail"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The properties dock holds two sections: style for the selected layer, and logo
                // settings, which show whether or not a layer is selected.
                if (_propsOpen)
                {
                    builder.OpenElement(654, "aside");
                    builder.AddAttribute(655, "class", "cover-studio__dock cover-studio__dock--props");
                    builder.AddAttribute(656, "data-testid", "cover-designer-dock-props");
                    builder.OpenElement(657, "section");
                    builder.AddAttribute(658, "class", "cover-designer__panel");
                    builder.AddAttribute(659, "data-testid", "cover-designer-style-panel");
                    builder.OpenElement(660, "h2");
                    builder.AddAttribute(661, "class", "cover-designer__panel-title");
                    builder.AddContent(662, L["CoverDesigner_StylePanel"].Value);
                    builder.CloseElement();
                    // SelectedLayer is read once into layerEdit, so the whole panel describes a
                    // single layer in this render. With no selection only the hint shows, and the
                    // logo section still follows.
                    LayerEdit? layerEdit = SelectedLayer;
                    if (layerEdit is null)
                    {
                        builder.OpenElement(663, "p");
                        builder.AddAttribute(664, "class", "cover-designer__hint");
                        builder.AddContent(665, L["CoverDesigner_SelectLayerHint"].Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        // The style panel branches on type. Text gets text fields, Shape gets fill
                        // and geometry fields, and every other type gets the image fields.
                        // Rotation, shadow and border come after the branch and apply to all
                        // three.
                        if (layerEdit.Type == LayerEditType.Text)
                        {
                            builder.OpenElement(666, "div");
                            builder.AddAttribute(667, "class", "cover-designer__field");
                            builder.OpenElement(668, "div");
                            builder.AddAttribute(669, "class", "cover-designer__field-label-row");
                            builder.OpenElement(670, "label");
                            builder.AddAttribute(671, "class", "cover-designer__field-label");
                            builder.AddAttribute(672, "for", "cover-designer-text");
                            builder.AddContent(673, L["CoverDesigner_LayerText"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(674, "\r\n                                            ");
                            // HelpHint, with key cover-text-layers, sits beside the text label
                            // inside a shared label row.
                            builder.OpenComponent<HelpHint>(675);
                            builder.AddComponentParameter(676, "HelpKey", "cover-text-layers");
                            builder.CloseComponent();
                            builder.CloseElement();
                            builder.AddMarkupContent(677, "\r\n                                        ");
                            builder.OpenElement(678, "textarea");
                            builder.AddAttribute(679, "id", "cover-designer-text");
                            builder.AddAttribute(680, "class", "os-input");
                            builder.AddAttribute(681, "rows", "3");
                            // The textarea's maxlength of 500 caps typing and pasting in the
                            // browser only. SetText receives the whole content at every input
                            // event, so the canvas text follows each keystroke after the
                            // re-render.
                            builder.AddAttribute(682, "maxlength", "500");
                            builder.AddAttribute(683, "data-testid", "cover-designer-layer-text-input");
                            builder.AddAttribute(684, "value", layerEdit.Text);
                            builder.AddAttribute(685, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetText(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.AddMarkupContent(686, "\r\n                                        ");
                            builder.OpenElement(687, "p");
                            builder.AddAttribute(688, "class", "cover-designer__hint");
                            builder.AddContent(689, L["CoverDesigner_LayerTextHint"].Value);
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(690, "div");
                            builder.AddAttribute(691, "class", "cover-designer__field");
                            builder.OpenElement(692, "label");
                            builder.AddAttribute(693, "class", "cover-designer__field-label");
                            builder.AddAttribute(694, "for", "cover-designer-font");
                            builder.AddContent(695, L["CoverDesigner_Font"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(696, "\r\n                                        ");
                            builder.OpenElement(697, "select");
                            builder.AddAttribute(698, "id", "cover-designer-font");
                            builder.AddAttribute(699, "class", "os-input");
                            builder.AddAttribute(700, "data-testid", "cover-designer-font-picker");
                            // The font select compares layerEdit.Font with the Id of each font in
                            // _fonts, while the options display DisplayName. If Font matches no
                            // Id, the browser has no option to show as selected.
                            builder.AddAttribute(701, "value", layerEdit.Font);
                            builder.AddAttribute(702, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFont(e.Value?.ToString())));
                            foreach (var font in _fonts)
                            {
                                builder.OpenElement(703, "option");
                                builder.AddAttribute(704, "value", font.Id);
                                builder.AddAttribute(705, "data-testid", "cover-designer-font-option");
                                builder.AddContent(706, font.DisplayName);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(707, "div");
                            builder.AddAttribute(708, "class", "cover-designer__field");
                            builder.OpenElement(709, "label");
                            builder.AddAttribute(710, "class", "cover-designer__field-label");
                            builder.AddAttribute(711, "for", "cover-designer-size");
                            builder.AddContent(712, L["CoverDesigner_Size"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(713, "\r\n                                        ");
                            builder.OpenElement(714, "input");
                            builder.AddAttribute(715, "id", "cover-designer-size");
                            builder.AddAttribute(716, "type", "range");
                            builder.AddAttribute(717, "min", "1");
                            builder.AddAttribute(718, "max", "50");
                            builder.AddAttribute(719, "step", "1");
                            builder.AddAttribute(720, "data-testid", "cover-designer-size");
                            // Text size is a fraction shown as whole percent from 1 to 50. SizePct
                            // 0.08 shows 8, and SizePct 0.125 shows 12 because halves round to
                            // even. A SizePct of 0.6 would give 60, and the browser pins the thumb
                            // at the maximum of 50.
                            builder.AddAttribute(721, "value", (int)Math.Round(layerEdit.SizePct * 100d));
                            builder.AddAttribute(722, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetSizePct(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(723, "div");
                            builder.AddAttribute(724, "class", "cover-designer__field");
                            builder.OpenElement(725, "label");
                            builder.AddAttribute(726, "class", "cover-designer__field-label");
                            builder.AddAttribute(727, "for", "cover-designer-colour");
                            builder.AddContent(728, L["CoverDesigner_Colour"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(729, "\r\n                                        ");
                            builder.OpenElement(730, "input");
                            builder.AddAttribute(731, "id", "cover-designer-colour");
                            builder.AddAttribute(732, "type", "color");
                            builder.AddAttribute(733, "data-testid", "cover-designer-colour");
                            // The text colour picker takes layerEdit.Color directly. A colour not
                            // in #rrggbb form therefore shows as black in the picker, while the
                            // thumbnail in the list still uses the raw value.
                            builder.AddAttribute(734, "value", layerEdit.Color);
                            builder.AddAttribute(735, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetColour(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(736, "div");
                            builder.AddAttribute(737, "class", "cover-designer__field");
                            builder.OpenElement(738, "label");
                            builder.AddAttribute(739, "class", "cover-designer__field-label");
                            builder.AddAttribute(740, "for", "cover-designer-align");
                            builder.AddContent(741, L["CoverDesigner_Align"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(742, "\r\n                                        ");
                            builder.OpenElement(743, "select");
                            builder.AddAttribute(744, "id", "cover-designer-align");
                            builder.AddAttribute(745, "class", "os-input");
                            builder.AddAttribute(746, "data-testid", "cover-designer-align");
                            builder.AddAttribute(747, "value", layerEdit.Align);
                            builder.AddAttribute(748, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetAlign(e.Value?.ToString())));
                            // One option is rendered per AllAligns value, with its label key built
                            // from the name. The select's value is layerEdit.Align, so both sides
                            // use the same enum text.
                            foreach (CoverTextAlign align in AllAligns)
                            {
                                builder.OpenElement(749, "option");
                                builder.AddAttribute(750, "value", align);
                                builder.AddContent(751, L[$"CoverDesigner_Align_{align}"].Value);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();

                            // Bold, italic and underline are independent checkboxes. Each is bound
                            // to its own flag and setter, using the same bool cast as the prompt
                            // checkboxes.
                            builder.OpenElement(752, "label");
                            builder.AddAttribute(753, "class", "cover-designer__check");
                            builder.OpenElement(754, "input");
                            builder.AddAttribute(755, "type", "checkbox");
                            builder.AddAttribute(756, "checked", layerEdit.Bold);
                            builder.AddAttribute(757, "data-testid", "cover-designer-bold");
                            builder.AddAttribute(758, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetBold((bool)(e.Value ?? false))));
                            builder.CloseElement();
                            builder.AddMarkupContent(759, "\r\n                                        ");
                            builder.AddContent(760, L["CoverDesigner_Bold"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(761, "\r\n                                    ");
                            builder.OpenElement(762, "label");
                            builder.AddAttribute(763, "class", "cover-designer__check");
                            builder.OpenElement(764, "input");
                            builder.AddAttribute(765, "type", "checkbox");
                            builder.AddAttribute(766, "checked", layerEdit.Italic);
                            builder.AddAttribute(767, "data-testid", "cover-designer-italic");
                            builder.AddAttribute(768, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetItalic((bool)(e.Value ?? false))));
                            builder.CloseElement();
                            builder.AddMarkupContent(769, "\r\n                                        ");
                            builder.AddContent(770, L["CoverDesigner_Italic"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(771, "\r\n                                    ");
                            builder.OpenElement(772, "label");
                            builder.AddAttribute(773, "class", "cover-designer__check");
                            builder.OpenElement(774, "input");
                            builder.AddAttribute(775, "type", "checkbox");
                            builder.AddAttribute(776, "checked", layerEdit.Underline);
                            builder.AddAttribute(777, "data-testid", "cover-designer-underline");
                            builder.AddAttribute(778, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetUnderline((bool)(e.Value ?? false))));
                            builder.CloseElement();
                            builder.AddMarkupContent(779, "\r\n                                        ");
                            builder.AddContent(780, L["CoverDesigner_Underline"].Value);
                            builder.CloseElement();
                        }
                        else if (layerEdit.Type == LayerEditType.Shape)
                        {
                            builder.OpenElement(781, "div");
                            builder.AddAttribute(782, "class", "cover-designer__field");
                            builder.OpenElement(783, "label");
                            builder.AddAttribute(784, "class", "cover-designer__field-label");
                            builder.AddAttribute(785, "for", "cover-designer-fill-kind");
                            builder.AddContent(786, L["CoverDesigner_FillKind"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(787, "\r\n                                        ");
                            builder.OpenElement(788, "select");
                            builder.AddAttribute(789, "id", "cover-designer-fill-kind");
                            builder.AddAttribute(790, "class", "os-input");
                            builder.AddAttribute(791, "data-testid", "cover-designer-fill-kind");
                            // A shape's fill is either Color or Gradient, the only two options
                            // offered. Any FillKind other than Color shows the gradient editor.
                            builder.AddAttribute(792, "value", layerEdit.FillKind);
                            builder.AddAttribute(793, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFillKind(e.Value?.ToString())));
                            builder.OpenElement(794, "option");
                            builder.AddAttribute(795, "value", CoverFillKind.Color);
                            builder.AddContent(796, L["CoverDesigner_FillKind_Color"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(797, "\r\n                                            ");
                            builder.OpenElement(798, "option");
                            builder.AddAttribute(799, "value", CoverFillKind.Gradient);
                            builder.AddContent(800, L["CoverDesigner_FillKind_Gradient"].Value);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            if (layerEdit.FillKind == CoverFillKind.Color)
                            {
                                builder.OpenElement(801, "div");
                                builder.AddAttribute(802, "class", "cover-designer__field");
                                builder.OpenElement(803, "label");
                                builder.AddAttribute(804, "class", "cover-designer__field-label");
                                builder.AddAttribute(805, "for", "cover-designer-fill-colour");
                                builder.AddContent(806, L["CoverDesigner_FillColour"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(807, "\r\n                                            ");
                                builder.OpenElement(808, "input");
                                builder.AddAttribute(809, "id", "cover-designer-fill-colour");
                                builder.AddAttribute(810, "type", "color");
                                builder.AddAttribute(811, "data-testid", "cover-designer-fill-colour");
                                builder.AddAttribute(812, "value", layerEdit.FillColor);
                                builder.AddAttribute(813, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFillColour(e.Value?.ToString())));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            else
                            {
                                builder.OpenElement(814, "div");
                                builder.AddAttribute(815, "class", "cover-designer__field");
                                builder.OpenElement(816, "label");
                                builder.AddAttribute(817, "class", "cover-designer__field-label");
                                builder.AddAttribute(818, "for", "cover-designer-fill-gradient-type");
                                builder.AddContent(819, L["CoverDesigner_GradientType"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(820, "\r\n                                            ");
                                builder.OpenElement(821, "select");
                                builder.AddAttribute(822, "id", "cover-designer-fill-gradient-type");
                                builder.AddAttribute(823, "class", "os-input");
                                builder.AddAttribute(824, "data-testid", "cover-designer-fill-gradient-type");
                                builder.AddAttribute(825, "value", layerEdit.FillGradientType);
                                builder.AddAttribute(826, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFillGradientType(e.Value?.ToString())));
                                builder.OpenElement(827, "option");
                                builder.AddAttribute(828, "value", CoverGradientType.Linear);
                                builder.AddContent(829, L["CoverDesigner_GradientType_Linear"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(830, "\r\n                                                ");
                                builder.OpenElement(831, "option");
                                builder.AddAttribute(832, "value", CoverGradientType.Radial);
                                builder.AddContent(833, L["CoverDesigner_GradientType_Radial"].Value);
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                                // As with the background gradient, the angle slider appears only
                                // for linear fills. It shows FillGradientAngle rounded to whole
                                // degrees between 0 and 359.
                                if (layerEdit.FillGradientType == CoverGradientType.Linear)
                                {
                                    builder.OpenElement(834, "div");
                                    builder.AddAttribute(835, "class", "cover-designer__field");
                                    builder.OpenElement(836, "label");
                                    builder.AddAttribute(837, "class", "cover-designer__field-label");
                                    builder.AddAttribute(838, "for", "cover-designer-fill-gradient-angle");
                                    builder.AddContent(839, L["CoverDesigner_GradientAngle"].Value);
                                    builder.CloseElement();
                                    builder.AddMarkupContent(840, "\r\n                                                ");
                                    builder.OpenElement(841, "input");
                                    builder.AddAttribute(842, "id", "cover-designer-fill-gradient-angle");
                                    builder.AddAttribute(843, "type", "range");
                                    builder.AddAttribute(844, "min", "0");
                                    builder.AddAttribute(845, "max", "359");
                                    builder.AddAttribute(846, "step", "1");
                                    builder.AddAttribute(847, "data-testid", "cover-designer-fill-gradient-angle");
                                    builder.AddAttribute(848, "value", (int)Math.Round(layerEdit.FillGradientAngle));
                                    builder.AddAttribute(849, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFillGradientAngle(e.Value?.ToString())));
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                builder.OpenElement(850, "div");
                                builder.AddAttribute(851, "class", "cover-designer__field");
                                builder.AddAttribute(852, "data-testid", "cover-designer-fill-gradient-stops");
                                builder.OpenElement(853, "span");
                                builder.AddAttribute(854, "class", "cover-designer__field-label");
                                builder.AddContent(855, L["CoverDesigner_GradientStops"].Value);
                                builder.CloseElement();
                                // The shape's stops use the same layout and the same
                                // MinGradientStops and MaxGradientStops limits as the background
                                // gradient. They are bound to layerEdit.FillGradientStops and the
                                // SetFill… handlers instead. stopIndex is copied for the same
                                // for-loop reason as on the background stops.
                                for (int gi = 0; gi < layerEdit.FillGradientStops.Count; gi++)
                                {
                                    int stopIndex = gi;
                                    var stop = layerEdit.FillGradientStops[stopIndex];
                                    builder.OpenElement(856, "div");
                                    builder.AddAttribute(857, "class", "cover-designer__gradient-stop");
                                    builder.OpenElement(858, "input");
                                    builder.AddAttribute(859, "type", "color");
                                    builder.AddAttribute(860, "value", stop.Color);
                                    builder.AddAttribute(861, "data-testid", $"cover-designer-fill-gradient-stop-colour-{stopIndex}");
                                    builder.AddAttribute(862, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFillGradientStopColour(stopIndex, e.Value?.ToString())));
                                    builder.CloseElement();
                                    builder.AddMarkupContent(863, "\r\n                                                    ");
                                    builder.OpenElement(864, "input");
                                    builder.AddAttribute(865, "type", "range");
                                    builder.AddAttribute(866, "min", "0");
                                    builder.AddAttribute(867, "max", "100");
                                    builder.AddAttribute(868, "step", "1");
                                    builder.AddAttribute(869, "value", (int)Math.Round(stop.Pos * 100d));
                                    builder.AddAttribute(870, "data-testid", $"cover-designer-fill-gradient-stop-pos-{stopIndex}");
                                    builder.AddAttribute(871, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFillGradientStopPos(stopIndex, e.Value?.ToString())));
                                    builder.CloseElement();
                                    builder.AddMarkupContent(872, "\r\n                                                    ");
                                    builder.OpenElement(873, "button");
                                    builder.AddAttribute(874, "class", "os-btn os-btn-ghost os-btn-sm");
                                    builder.AddAttribute(875, "type", "button");
                                    builder.AddAttribute(876, "disabled", layerEdit.FillGradientStops.Count <= MinGradientStops);
                                    builder.AddAttribute(877, "aria-label", L["CoverDesigner_GradientStopRemove"].Value);
                                    builder.AddAttribute(878, "data-testid", $"cover-designer-fill-gradient-stop-remove-{stopIndex}");
                                    builder.AddAttribute(879, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFillGradientStop(stopIndex)));
                                    builder.AddMarkupContent(880, "✕");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                                builder.OpenElement(881, "button");
                                builder.AddAttribute(882, "class", "os-btn os-btn-outline os-btn-sm");
                                builder.AddAttribute(883, "type", "button");
                                builder.AddAttribute(884, "disabled", layerEdit.FillGradientStops.Count >= MaxGradientStops);
                                builder.AddAttribute(885, "data-testid", "cover-designer-fill-gradient-stop-add");
                                builder.AddAttribute(886, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddFillGradientStop));
                                builder.AddContent(887, L["CoverDesigner_GradientStopAdd"].Value);
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            // Only rectangles get a corner radius control here, shown from 0 to 50
                            // as CornerRadiusPct × 100, so 0.25 shows 25. Other shapes show no
                            // control for CornerRadiusPct.
                            if (layerEdit.Shape == CoverShapeKind.Rect)
                            {
                                builder.OpenElement(888, "div");
                                builder.AddAttribute(889, "class", "cover-designer__field");
                                builder.OpenElement(890, "label");
                                builder.AddAttribute(891, "class", "cover-designer__field-label");
                                builder.AddAttribute(892, "for", "cover-designer-corner-radius");
                                builder.AddContent(893, L["CoverDesigner_CornerRadius"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(894, "\r\n                                            ");
                                builder.OpenElement(895, "input");
                                builder.AddAttribute(896, "id", "cover-designer-corner-radius");
                                builder.AddAttribute(897, "type", "range");
                                builder.AddAttribute(898, "min", "0");
                                builder.AddAttribute(899, "max", "50");
                                builder.AddAttribute(900, "step", "1");
                                builder.AddAttribute(901, "data-testid", "cover-designer-corner-radius");
                                builder.AddAttribute(902, "value", (int)Math.Round(layerEdit.CornerRadiusPct * 100d));
                                builder.AddAttribute(903, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetCornerRadiusPct(e.Value?.ToString())));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            // Star points and polygon sides are whole numbers used directly as
                            // slider values from 3 to 12, without scaling. Each field appears only
                            // for its own shape kind.
                            if (layerEdit.Shape == CoverShapeKind.Star)
                            {
                                builder.OpenElement(904, "div");
                                builder.AddAttribute(905, "class", "cover-designer__field");
                                builder.OpenElement(906, "label");
                                builder.AddAttribute(907, "class", "cover-designer__field-label");
                                builder.AddAttribute(908, "for", "cover-designer-points");
                                builder.AddContent(909, L["CoverDesigner_Points"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(910, "\r\n                                            ");
                                builder.OpenElement(911, "input");
                                builder.AddAttribute(912, "id", "cover-designer-points");
                                builder.AddAttribute(913, "type", "range");
                                builder.AddAttribute(914, "min", "3");
                                builder.AddAttribute(915, "max", "12");
                                builder.AddAttribute(916, "step", "1");
                                builder.AddAttribute(917, "data-testid", "cover-designer-points");
                                builder.AddAttribute(918, "value", layerEdit.Points);
                                builder.AddAttribute(919, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetPoints(e.Value?.ToString())));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            if (layerEdit.Shape == CoverShapeKind.Polygon)
                            {
                                builder.OpenElement(920, "div");
                                builder.AddAttribute(921, "class", "cover-designer__field");
                                builder.OpenElement(922, "label");
                                builder.AddAttribute(923, "class", "cover-designer__field-label");
                                builder.AddAttribute(924, "for", "cover-designer-sides");
                                builder.AddContent(925, L["CoverDesigner_Sides"].Value);
                                builder.CloseElement();
                                builder.AddMarkupContent(926, "\r\n                                            ");
                                builder.OpenElement(927, "input");
                                builder.AddAttribute(928, "id", "cover-designer-sides");
                                builder.AddAttribute(929, "type", "range");
                                builder.AddAttribute(930, "min", "3");
                                builder.AddAttribute(931, "max", "12");
                                builder.AddAttribute(932, "step", "1");
                                builder.AddAttribute(933, "data-testid", "cover-designer-sides");
                                builder.AddAttribute(934, "value", layerEdit.Sides);
                                builder.AddAttribute(935, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetSides(e.Value?.ToString())));
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            // Opacity shows from 0 to 100 as Opacity × 100: 0.5 shows 50, and 1
                            // shows 100.
                            builder.OpenElement(936, "div");
                            builder.AddAttribute(937, "class", "cover-designer__field");
                            builder.OpenElement(938, "label");
                            builder.AddAttribute(939, "class", "cover-designer__field-label");
                            builder.AddAttribute(940, "for", "cover-designer-opacity");
                            builder.AddContent(941, L["CoverDesigner_Opacity"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(942, "\r\n                                        ");
                            builder.OpenElement(943, "input");
                            builder.AddAttribute(944, "id", "cover-designer-opacity");
                            builder.AddAttribute(945, "type", "range");
                            builder.AddAttribute(946, "min", "0");
                            builder.AddAttribute(947, "max", "100");
                            builder.AddAttribute(948, "step", "1");
                            builder.AddAttribute(949, "data-testid", "cover-designer-opacity");
                            builder.AddAttribute(950, "value", (int)Math.Round(layerEdit.Opacity * 100d));
                            builder.AddAttribute(951, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetOpacity(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        else
                        {
                            // Image layers, and any type other than Text or Shape, get fit, corner
                            // radius, opacity and filters. Corner radius and opacity call the same
                            // SetCornerRadiusPct and SetOpacity handlers as the shape controls,
                            // with the same × 100 scale but separate element ids.
                            builder.OpenElement(952, "div");
                            builder.AddAttribute(953, "class", "cover-designer__field");
                            builder.OpenElement(954, "label");
                            builder.AddAttribute(955, "class", "cover-designer__field-label");
                            builder.AddAttribute(956, "for", "cover-designer-image-fit");
                            builder.AddContent(957, L["CoverDesigner_ImageFit"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(958, "\r\n                                        ");
                            builder.OpenElement(959, "select");
                            builder.AddAttribute(960, "id", "cover-designer-image-fit");
                            builder.AddAttribute(961, "class", "os-input");
                            builder.AddAttribute(962, "data-testid", "cover-designer-image-fit");
                            // Fit offers only Contain and Cover, both written from CoverImageFit
                            // values, as the select's value is.
                            builder.AddAttribute(963, "value", layerEdit.ImageFit);
                            builder.AddAttribute(964, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetImageFit(e.Value?.ToString())));
                            builder.OpenElement(965, "option");
                            builder.AddAttribute(966, "value", CoverImageFit.Contain);
                            builder.AddContent(967, L["CoverDesigner_ImageFit_Contain"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(968, "\r\n                                            ");
                            builder.OpenElement(969, "option");
                            builder.AddAttribute(970, "value", CoverImageFit.Cover);
                            builder.AddContent(971, L["CoverDesigner_ImageFit_Cover"].Value);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(972, "div");
                            builder.AddAttribute(973, "class", "cover-designer__field");
                            builder.OpenElement(974, "label");
                            builder.AddAttribute(975, "class", "cover-designer__field-label");
                            builder.AddAttribute(976, "for", "cover-designer-image-corner-radius");
                            builder.AddContent(977, L["CoverDesigner_CornerRadius"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(978, "\r\n                                        ");
                            builder.OpenElement(979, "input");
                            builder.AddAttribute(980, "id", "cover-designer-image-corner-radius");
                            builder.AddAttribute(981, "type", "range");
                            builder.AddAttribute(982, "min", "0");
                            builder.AddAttribute(983, "max", "50");
                            builder.AddAttribute(984, "step", "1");
                            builder.AddAttribute(985, "data-testid", "cover-designer-image-corner-radius");
                            builder.AddAttribute(986, "value", (int)Math.Round(layerEdit.CornerRadiusPct * 100d));
                            builder.AddAttribute(987, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetCornerRadiusPct(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(988, "div");
                            builder.AddAttribute(989, "class", "cover-designer__field");
                            builder.OpenElement(990, "label");
                            builder.AddAttribute(991, "class", "cover-designer__field-label");
                            builder.AddAttribute(992, "for", "cover-designer-image-opacity");
                            builder.AddContent(993, L["CoverDesigner_Opacity"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(994, "\r\n                                        ");
                            builder.OpenElement(995, "input");
                            builder.AddAttribute(996, "id", "cover-designer-image-opacity");
                            builder.AddAttribute(997, "type", "range");
                            builder.AddAttribute(998, "min", "0");
                            builder.AddAttribute(999, "max", "100");
                            builder.AddAttribute(1000, "step", "1");
                            builder.AddAttribute(1001, "data-testid", "cover-designer-image-opacity");
                            builder.AddAttribute(1002, "value", (int)Math.Round(layerEdit.Opacity * 100d));
                            builder.AddAttribute(1003, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetOpacity(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(1004, "h3");
                            builder.AddAttribute(1005, "class", "cover-designer__panel-title");
                            builder.AddContent(1006, L["CoverDesigner_FilterTitle"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1007, "\r\n                                    ");
                            builder.OpenElement(1008, "div");
                            builder.AddAttribute(1009, "class", "cover-designer__field");
                            builder.OpenElement(1010, "label");
                            builder.AddAttribute(1011, "class", "cover-designer__field-label");
                            builder.AddAttribute(1012, "for", "cover-designer-filter-brightness");
                            builder.AddContent(1013, L["CoverDesigner_FilterBrightness"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1014, "\r\n                                        ");
                            // Filters are shown as percentages of their stored factor. Brightness,
                            // contrast and saturation run from 0 to 300 as value × 100, so 1.0
                            // shows 100 and 2.5 shows 250. Hue uses whole degrees from −180 to 180
                            // without scaling. Blur runs from 0 to 10 as FilterBlurPct × 100, so
                            // 0.04 shows 4.
                            builder.OpenElement(1015, "input");
                            builder.AddAttribute(1016, "id", "cover-designer-filter-brightness");
                            builder.AddAttribute(1017, "type", "range");
                            builder.AddAttribute(1018, "min", "0");
                            builder.AddAttribute(1019, "max", "300");
                            builder.AddAttribute(1020, "step", "1");
                            builder.AddAttribute(1021, "data-testid", "cover-designer-filter-brightness");
                            builder.AddAttribute(1022, "value", (int)Math.Round(layerEdit.FilterBrightness * 100d));
                            builder.AddAttribute(1023, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFilterBrightness(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1024, "\r\n                                    ");
                            builder.OpenElement(1025, "div");
                            builder.AddAttribute(1026, "class", "cover-designer__field");
                            builder.OpenElement(1027, "label");
                            builder.AddAttribute(1028, "class", "cover-designer__field-label");
                            builder.AddAttribute(1029, "for", "cover-designer-filter-contrast");
                            builder.AddContent(1030, L["CoverDesigner_FilterContrast"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1031, "\r\n                                        ");
                            builder.OpenElement(1032, "input");
                            builder.AddAttribute(1033, "id", "cover-designer-filter-contrast");
                            builder.AddAttribute(1034, "type", "range");
                            builder.AddAttribute(1035, "min", "0");
                            builder.AddAttribute(1036, "max", "300");
                            builder.AddAttribute(1037, "step", "1");
                            builder.AddAttribute(1038, "data-testid", "cover-designer-filter-contrast");
                            builder.AddAttribute(1039, "value", (int)Math.Round(layerEdit.FilterContrast * 100d));
                            builder.AddAttribute(1040, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFilterContrast(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1041, "\r\n                                    ");
                            builder.OpenElement(1042, "div");
                            builder.AddAttribute(1043, "class", "cover-designer__field");
                            builder.OpenElement(1044, "label");
                            builder.AddAttribute(1045, "class", "cover-designer__field-label");
                            builder.AddAttribute(1046, "for", "cover-designer-filter-saturation");
                            builder.AddContent(1047, L["CoverDesigner_FilterSaturation"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1048, "\r\n                                        ");
                            builder.OpenElement(1049, "input");
                            builder.AddAttribute(1050, "id", "cover-designer-filter-saturation");
                            builder.AddAttribute(1051, "type", "range");
                            builder.AddAttribute(1052, "min", "0");
                            builder.AddAttribute(1053, "max", "300");
                            builder.AddAttribute(1054, "step", "1");
                            builder.AddAttribute(1055, "data-testid", "cover-designer-filter-saturation");
                            builder.AddAttribute(1056, "value", (int)Math.Round(layerEdit.FilterSaturation * 100d));
                            builder.AddAttribute(1057, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFilterSaturation(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1058, "\r\n                                    ");
                            builder.OpenElement(1059, "div");
                            builder.AddAttribute(1060, "class", "cover-designer__field");
                            builder.OpenElement(1061, "label");
                            builder.AddAttribute(1062, "class", "cover-designer__field-label");
                            builder.AddAttribute(1063, "for", "cover-designer-filter-hue");
                            builder.AddContent(1064, L["CoverDesigner_FilterHue"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1065, "\r\n                                        ");
                            builder.OpenElement(1066, "input");
                            builder.AddAttribute(1067, "id", "cover-designer-filter-hue");
                            builder.AddAttribute(1068, "type", "range");
                            builder.AddAttribute(1069, "min", "-180");
                            builder.AddAttribute(1070, "max", "180");
                            builder.AddAttribute(1071, "step", "1");
                            builder.AddAttribute(1072, "data-testid", "cover-designer-filter-hue");
                            builder.AddAttribute(1073, "value", (int)Math.Round(layerEdit.FilterHueDeg));
                            builder.AddAttribute(1074, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFilterHue(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1075, "\r\n                                    ");
                            builder.OpenElement(1076, "div");
                            builder.AddAttribute(1077, "class", "cover-designer__field");
                            builder.OpenElement(1078, "label");
                            builder.AddAttribute(1079, "class", "cover-designer__field-label");
                            builder.AddAttribute(1080, "for", "cover-designer-filter-blur");
                            builder.AddContent(1081, L["CoverDesigner_FilterBlur"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1082, "\r\n                                        ");
                            builder.OpenElement(1083, "input");
                            builder.AddAttribute(1084, "id", "cover-designer-filter-blur");
                            builder.AddAttribute(1085, "type", "range");
                            builder.AddAttribute(1086, "min", "0");
                            builder.AddAttribute(1087, "max", "10");
                            builder.AddAttribute(1088, "step", "1");
                            builder.AddAttribute(1089, "data-testid", "cover-designer-filter-blur");
                            builder.AddAttribute(1090, "value", (int)Math.Round(layerEdit.FilterBlurPct * 100d));
                            builder.AddAttribute(1091, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetFilterBlur(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.OpenElement(1092, "div");
                            builder.AddAttribute(1093, "class", "cover-designer__filter-presets");
                            builder.AddAttribute(1094, "data-testid", "cover-designer-filter-presets");
                            // Each preset button captures its FilterPreset through preset and
                            // calls ApplyFilterPreset. Nothing here compares a preset with the
                            // current filter values, so no button shows a selected state.
                            foreach (FilterPreset p in AllFilterPresets)
                            {
                                var preset = p;
                                builder.OpenElement(1095, "button");
                                builder.AddAttribute(1096, "class", "os-btn os-btn-outline os-btn-sm");
                                builder.AddAttribute(1097, "type", "button");
                                builder.AddAttribute(1098, "data-testid", $"cover-designer-filter-preset-{preset}");
                                builder.AddAttribute(1099, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyFilterPreset(preset)));
                                builder.AddContent(1100, L[$"CoverDesigner_FilterPreset_{preset}"].Value);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }

                        // Rotation, shadow and border come after the type branch, so every
                        // selected layer gets them. Rotation runs from −45 to 45 whole degrees. A
                        // Rotation outside that span still renders, and the browser pins the
                        // slider thumb at the nearer end, so 90 shows at 45.
                        builder.OpenElement(1101, "div");
                        builder.AddAttribute(1102, "class", "cover-designer__field");
                        builder.OpenElement(1103, "label");
                        builder.AddAttribute(1104, "class", "cover-designer__field-label");
                        builder.AddAttribute(1105, "for", "cover-designer-rotation");
                        builder.AddContent(1106, L["CoverDesigner_Rotation"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(1107, "\r\n                                    ");
                        builder.OpenElement(1108, "input");
                        builder.AddAttribute(1109, "id", "cover-designer-rotation");
                        builder.AddAttribute(1110, "type", "range");
                        builder.AddAttribute(1111, "min", "-45");
                        builder.AddAttribute(1112, "max", "45");
                        builder.AddAttribute(1113, "step", "1");
                        builder.AddAttribute(1114, "data-testid", "cover-designer-rotation");
                        builder.AddAttribute(1115, "value", (int)Math.Round(layerEdit.Rotation));
                        builder.AddAttribute(1116, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetRotation(e.Value?.ToString())));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(1117, "h3");
                        builder.AddAttribute(1118, "class", "cover-designer__panel-title");
                        builder.AddContent(1119, L["CoverDesigner_Shadow"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(1120, "\r\n                                ");
                        builder.OpenElement(1121, "label");
                        builder.AddAttribute(1122, "class", "cover-designer__check");
                        builder.OpenElement(1123, "input");
                        builder.AddAttribute(1124, "type", "checkbox");
                        builder.AddAttribute(1125, "checked", layerEdit.ShadowOn);
                        builder.AddAttribute(1126, "data-testid", "cover-designer-shadow-on");
                        builder.AddAttribute(1127, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetShadowOn((bool)(e.Value ?? false))));
                        builder.CloseElement();
                        builder.AddMarkupContent(1128, "\r\n                                    ");
                        builder.AddContent(1129, L["CoverDesigner_ShadowEnable"].Value);
                        builder.CloseElement();
                        // Shadow colour and blur appear only while ShadowOn is true. Turning the
                        // shadow off hides these fields, and this render does not clear the stored
                        // values.
                        if (layerEdit.ShadowOn)
                        {
                            builder.OpenElement(1130, "div");
                            builder.AddAttribute(1131, "class", "cover-designer__field");
                            builder.OpenElement(1132, "label");
                            builder.AddAttribute(1133, "class", "cover-designer__field-label");
                            builder.AddAttribute(1134, "for", "cover-designer-shadow-colour");
                            builder.AddContent(1135, L["CoverDesigner_ShadowColour"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1136, "\r\n                                        ");
                            builder.OpenElement(1137, "input");
                            builder.AddAttribute(1138, "id", "cover-designer-shadow-colour");
                            builder.AddAttribute(1139, "type", "color");
                            // The shadow picker is fed Rgb(ShadowColor) rather than the raw field,
                            // because a color input can display only a #rrggbb value. The border
                            // colour below does the same with StrokeColor.
                            builder.AddAttribute(1140, "value", Rgb(layerEdit.ShadowColor));
                            builder.AddAttribute(1141, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetShadowColour(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1142, "\r\n                                    ");
                            builder.OpenElement(1143, "div");
                            builder.AddAttribute(1144, "class", "cover-designer__field");
                            builder.OpenElement(1145, "label");
                            builder.AddAttribute(1146, "class", "cover-designer__field-label");
                            builder.AddAttribute(1147, "for", "cover-designer-shadow-blur");
                            builder.AddContent(1148, L["CoverDesigner_ShadowBlur"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1149, "\r\n                                        ");
                            builder.OpenElement(1150, "input");
                            builder.AddAttribute(1151, "id", "cover-designer-shadow-blur");
                            builder.AddAttribute(1152, "type", "range");
                            builder.AddAttribute(1153, "min", "0");
                            builder.AddAttribute(1154, "max", "10");
                            builder.AddAttribute(1155, "step", "1");
                            // Shadow blur shows ShadowBlurPct × 100 on a 0–10 slider, so 0.03
                            // shows 3 and 0.1 shows 10.
                            builder.AddAttribute(1156, "value", (int)Math.Round(layerEdit.ShadowBlurPct * 100d));
                            builder.AddAttribute(1157, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetShadowBlur(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        builder.OpenElement(1158, "h3");
                        builder.AddAttribute(1159, "class", "cover-designer__panel-title");
                        builder.AddContent(1160, L["CoverDesigner_Border"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(1161, "\r\n                                ");
                        builder.OpenElement(1162, "label");
                        builder.AddAttribute(1163, "class", "cover-designer__check");
                        builder.OpenElement(1164, "input");
                        builder.AddAttribute(1165, "type", "checkbox");
                        builder.AddAttribute(1166, "checked", layerEdit.StrokeOn);
                        builder.AddAttribute(1167, "data-testid", "cover-designer-border-on");
                        builder.AddAttribute(1168, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetStrokeOn((bool)(e.Value ?? false))));
                        builder.CloseElement();
                        builder.AddMarkupContent(1169, "\r\n                                    ");
                        builder.AddContent(1170, L["CoverDesigner_BorderEnable"].Value);
                        builder.CloseElement();
                        // Border colour and width follow the same show-when-on pattern as the
                        // shadow, driven by StrokeOn.
                        if (layerEdit.StrokeOn)
                        {
                            builder.OpenElement(1171, "div");
                            builder.AddAttribute(1172, "class", "cover-designer__field");
                            builder.OpenElement(1173, "label");
                            builder.AddAttribute(1174, "class", "cover-designer__field-label");
                            builder.AddAttribute(1175, "for", "cover-designer-border-colour");
                            builder.AddContent(1176, L["CoverDesigner_BorderColour"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1177, "\r\n                                        ");
                            builder.OpenElement(1178, "input");
                            builder.AddAttribute(1179, "id", "cover-designer-border-colour");
                            builder.AddAttribute(1180, "type", "color");
                            builder.AddAttribute(1181, "value", Rgb(layerEdit.StrokeColor));
                            builder.AddAttribute(1182, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetStrokeColour(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1183, "\r\n                                    ");
                            builder.OpenElement(1184, "div");
                            builder.AddAttribute(1185, "class", "cover-designer__field");
                            builder.OpenElement(1186, "label");
                            builder.AddAttribute(1187, "class", "cover-designer__field-label");
                            builder.AddAttribute(1188, "for", "cover-designer-border-width");
                            builder.AddContent(1189, L["CoverDesigner_BorderWidth"].Value);
                            builder.CloseElement();
                            builder.AddMarkupContent(1190, "\r\n                                        ");
                            builder.OpenElement(1191, "input");
                            builder.AddAttribute(1192, "id", "cover-designer-border-width");
                            builder.AddAttribute(1193, "type", "range");
                            builder.AddAttribute(1194, "min", "1");
                            builder.AddAttribute(1195, "max", "50");
                            builder.AddAttribute(1196, "step", "1");
                            // Border width uses a finer scale than the other fractions:
                            // StrokeWidthPct × 1000 on a 1–50 slider, so 0.005 shows 5 and 0.05
                            // shows 50. A width of 0 would give 0, and the browser pins the thumb
                            // at the minimum of 1.
                            builder.AddAttribute(1197, "value", (int)Math.Round(layerEdit.StrokeWidthPct * 1000d));
                            builder.AddAttribute(1198, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetStrokeWidth(e.Value?.ToString())));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(1199, "\r\n\r\n                        ");

                    // The logo section renders whenever the properties dock is open, whether or
                    // not a layer is selected.
                    builder.OpenElement(1200, "section");
                    builder.AddAttribute(1201, "class", "cover-designer__panel");
                    builder.AddAttribute(1202, "data-testid", "cover-designer-logo-panel");
                    builder.OpenElement(1203, "h2");
                    builder.AddAttribute(1204, "class", "cover-designer__panel-title");
                    builder.AddContent(1205, L["CoverDesigner_LogoPanel"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(1206, "\r\n\r\n                            ");
                    builder.OpenElement(1207, "div");
                    builder.AddAttribute(1208, "class", "cover-designer__field");
                    builder.OpenElement(1209, "label");
                    builder.AddAttribute(1210, "class", "cover-designer__field-label");
                    builder.AddAttribute(1211, "for", "cover-designer-logo-corner");
                    builder.AddContent(1212, L["CoverDesigner_LogoCorner"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(1213, "\r\n                                ");
                    builder.OpenElement(1214, "select");
                    builder.AddAttribute(1215, "id", "cover-designer-logo-corner");
                    builder.AddAttribute(1216, "class", "os-input");
                    builder.AddAttribute(1217, "data-testid", "cover-designer-logo-corner");
                    // The corner select lists AllCorners, with label keys of the form
                    // CoverDesigner_Corner_{name}. Its value is _logoCorner, written as the same
                    // enum text.
                    builder.AddAttribute(1218, "value", _logoCorner);
                    builder.AddAttribute(1219, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetLogoCorner(e.Value?.ToString())));
                    foreach (CoverLogoCorner corner in AllCorners)
                    {
                        builder.OpenElement(1220, "option");
                        builder.AddAttribute(1221, "value", corner);
                        builder.AddContent(1222, L[$"CoverDesigner_Corner_{corner}"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(1223, "\r\n\r\n                            ");
                    builder.OpenElement(1224, "label");
                    builder.AddAttribute(1225, "class", "cover-designer__check");
                    builder.OpenElement(1226, "input");
                    builder.AddAttribute(1227, "type", "checkbox");
                    builder.AddAttribute(1228, "data-testid", "cover-designer-hide-logo");
                    builder.AddAttribute(1229, "checked", _logoHidden);
                    // Hiding the logo is disabled unless _authorIsPremium is true, but the
                    // checkbox still reflects _logoHidden. A hidden state that is already set
                    // therefore shows as checked, and a non-premium author cannot change it from
                    // here.
                    builder.AddAttribute(1230, "disabled", !_authorIsPremium);
                    builder.AddAttribute(1231, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetLogoHidden((bool)(e.Value ?? false))));
                    builder.CloseElement();
                    builder.AddMarkupContent(1232, "\r\n                                ");
                    builder.AddContent(1233, L["CoverDesigner_HideLogo"].Value);
                    builder.CloseElement();
                    // Non-premium authors also see an extra hint paragraph under the disabled
                    // checkbox.
                    if (!_authorIsPremium)
                    {
                        builder.OpenElement(1234, "p");
                        builder.AddAttribute(1235, "class", "cover-designer__hint");
                        builder.AddAttribute(1236, "data-testid", "cover-designer-hide-logo-hint");
                        builder.AddContent(1237, L["CoverDesigner_HideLogoPremiumHint"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The scrim renders while either dock is open, and a click on it closes both
                // through CloseDocks. It is hidden from assistive technology, so the dock toggles
                // remain the accessible way to close the docks.
                if (_toolsOpen || _propsOpen)
                {
                    builder.OpenElement(1238, "div");
                    builder.AddAttribute(1239, "class", "cover-studio__scrim");
                    builder.AddAttribute(1240, "data-testid", "cover-designer-scrim");
                    builder.AddAttribute(1241, "aria-hidden", "true");
                    builder.AddAttribute(1242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDocks));
                    builder.CloseElement();
                }
                // This closes the studio body opened before the tools dock. The next close ends
                // the cover-studio wrapper, which the loading and loaded states share.
                builder.CloseElement();
            }
            builder.CloseElement();

            // The leave dialog sits outside the studio wrapper, so it is part of the output even
            // while loading. IsVisible follows _showLeaveConfirm, confirm goes to
            // ConfirmLeaveAsync, and cancel goes to CancelLeave.
            builder.OpenComponent<SerialConfirmDialog>(1243);
            builder.AddComponentParameter(1244, "IsVisible", _showLeaveConfirm);
            builder.AddComponentParameter(1245, "Title", L["CoverDesigner_LeaveConfirmTitle"].Value);
            builder.AddComponentParameter(1246, "Message", L["CoverDesigner_LeaveConfirmMessage"].Value);
            builder.AddComponentParameter(1247, "ConfirmText", L["CoverDesigner_LeaveConfirmLeave"].Value);
            builder.AddComponentParameter(1248, "CancelText", L["CoverDesigner_LeaveConfirmStay"].Value);
            builder.AddComponentParameter(1249, "IsDanger", true);
            builder.AddComponentParameter(1250, "TestId", "cover-designer-leave-confirm");
            builder.AddComponentParameter(1251, "OnConfirm", EventCallback.Factory.Create(this, ConfirmLeaveAsync));
            builder.AddComponentParameter(1252, "OnCancel", EventCallback.Factory.Create(this, CancelLeave));
            builder.CloseComponent();
        }
    }
}
