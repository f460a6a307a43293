using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Pages.StoriesPages.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Step 2 of the story publish flow — pick a cover.
///
/// <para>
/// Authors can generate rounds of AI cover candidates, upload their own
/// PNG/JPEG/WebP cover (≤ 5&nbsp;MB), or pick one of the category's published
/// covers. Previous-round candidates stay selectable across rounds.
/// </para>
/// </summary>
[Route("/write/{Id:int}/publish/cover")]
public class PublishCover : ComponentBase, IAsyncDisposable
{
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private ILogger<PublishCover> Logger { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    [Parameter] public int Id { get; set; }

    /// <summary>Scoped-style attribute carried by every element of this page.</summary>
    private const string CssScope = "b-qi6gr83rrv";

    /// <summary>
    /// Maps the draft's last server-side generation error to a polite,
    /// user-facing line. The "image service is busy" case is translated;
    /// anything else passes through verbatim.
    /// </summary>
    private string? DescribeLastError(string? lastError) =>
        lastError == "The image service is busy right now. This round was not counted; please try again in a minute."
            ? L["PublishCover_GenerationBusy"]
            : lastError;

    /// <summary>
    /// Sequence numbers are fixed per source position, not per item, so the diffing logic can line
    /// up frames between renders. Inserting new elements needs fresh numbers, not renumbering of
    /// existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageStylesheets>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.WriteSurface);
        builder.CloseComponent();

        builder.OpenComponent<PageTitle>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(4, L["PublishCover_Title"].Value)));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "publish-page publish-cover-page");
        builder.AddAttribute(7, CssScope);

        if (!AuthState.IsLoggedIn)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "write-page__auth-gate");
            builder.AddAttribute(10, CssScope);
            builder.OpenElement(11, "h1");
            builder.AddAttribute(12, "class", "write-page__auth-title");
            builder.AddAttribute(13, CssScope);
            builder.AddContent(14, L["Write_Title"].Value);
            builder.CloseElement();
            builder.OpenComponent<LoginPrompt>(15);
            builder.AddComponentParameter(16, "Message", L["Write_AuthMessage"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "write-page__phone-only");
            builder.AddAttribute(19, "role", "status");
            builder.AddAttribute(20, CssScope);
            builder.OpenElement(21, "h2");
            builder.AddAttribute(22, "class", "write-page__phone-title");
            builder.AddAttribute(23, CssScope);
            builder.AddContent(24, L["Write_PhoneTitle"].Value);
            builder.CloseElement();
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "write-page__phone-message");
            builder.AddAttribute(27, CssScope);
            builder.AddContent(28, L["Write_PhoneOnlyMessage"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "publish-page__content");
            builder.AddAttribute(31, CssScope);

            if (_draft is null)
            {
                if (_draftLoadAttempted)
                {
                    builder.OpenComponent<PublishDraftUnavailable>(32);
                    builder.AddComponentParameter(33, "DraftId", Id);
                    builder.AddComponentParameter(34, "OnRetry", EventCallback.Factory.Create(this, RetryLoadDraftAsync));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(35, "p");
                    builder.AddAttribute(36, "class", "write-page__chapters-empty");
                    builder.AddAttribute(37, "role", "status");
                    builder.AddAttribute(38, CssScope);
                    builder.AddContent(39, L["Publish_LoadingDraft"].Value);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenComponent<PublishStepper>(40);
                builder.AddComponentParameter(41, "CurrentStep", 2);
                builder.CloseComponent();

                // Header: back button + title.
                builder.OpenElement(42, "header");
                builder.AddAttribute(43, "class", "publish-page__header");
                builder.AddAttribute(44, CssScope);
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "class", "os-btn os-btn-ghost os-btn-sm");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToDetails));
                builder.AddAttribute(49, CssScope);
                builder.AddContent(50, L["PublishCover_BackToDetails"].Value);
                builder.CloseElement();
                builder.OpenElement(51, "h1");
                builder.AddAttribute(52, "class", "publish-page__title");
                builder.AddAttribute(53, CssScope);
                builder.AddContent(54, L["PublishCover_Title"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "p");
                builder.AddAttribute(56, "class", "publish-page__intro");
                builder.AddAttribute(57, CssScope);
                // The localized intro is expected to hold a {0} slot for the remaining rounds.
                builder.AddContent(58, string.Format(L["PublishCover_Intro"].Value, _roundsRemaining));
                builder.CloseElement();

                if (!string.IsNullOrEmpty(_error))
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "publish-page__error-banner");
                    builder.AddAttribute(61, "role", "alert");
                    builder.AddAttribute(62, CssScope);
                    builder.AddContent(63, _error);
                    builder.CloseElement();
                }

                // Skeleton cards sit above the cover sections while generating, alongside any
                // candidates already present.
                if (_generating)
                {
                    builder.OpenElement(64, "section");
                    builder.AddAttribute(65, "class", "publish-page__section");
                    builder.AddAttribute(66, "data-testid", "publish-cover-generating");
                    builder.AddAttribute(67, CssScope);
                    builder.OpenElement(68, "p");
                    builder.AddAttribute(69, "class", "publish-cover-page__generating-hint");
                    builder.AddAttribute(70, CssScope);
                    builder.AddContent(71, L["PublishCover_GeneratingHint"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(72,
                        "<div class=\"publish-cover-page__grid\" b-qi6gr83rrv>" +
                        "<div class=\"publish-cover-page__skeleton\" b-qi6gr83rrv></div>" +
                        "<div class=\"publish-cover-page__skeleton\" b-qi6gr83rrv></div>" +
                        "<div class=\"publish-cover-page__skeleton\" b-qi6gr83rrv></div></div>");
                    builder.CloseElement();
                }

                if (Flags.CoverDesignerEnabled)
                {
                    // Current cover.
                    builder.OpenElement(73, "section");
                    builder.AddAttribute(74, "class", "publish-page__section publish-cover-page__section--current");
                    builder.AddAttribute(75, "data-testid", "publish-cover-current-section");
                    builder.AddAttribute(76, CssScope);
                    builder.OpenElement(77, "h2");
                    builder.AddAttribute(78, "class", "publish-page__section-title");
                    builder.AddAttribute(79, CssScope);
                    builder.AddContent(80, L["PublishCover_CurrentCover"].Value);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(_selectedCoverUrl))
                    {
                        builder.OpenElement(81, "div");
                        builder.AddAttribute(82, "class", "publish-cover-page__current");
                        builder.AddAttribute(83, CssScope);
                        builder.OpenElement(84, "img");
                        builder.AddAttribute(85, "src", MediaUrlResolver.Resolve(_selectedCoverUrl));
                        builder.AddAttribute(86, "alt", "");
                        builder.AddAttribute(87, CssScope);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(88, "p");
                        builder.AddAttribute(89, "class", "publish-cover-page__empty");
                        builder.AddAttribute(90, "data-testid", "publish-cover-current-empty");
                        builder.AddAttribute(91, CssScope);
                        builder.AddContent(92, L["PublishCover_NoCoverYet"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // Cover designer card.
                    builder.OpenElement(93, "section");
                    builder.AddAttribute(94, "class", "publish-page__section publish-cover-page__designer-card");
                    builder.AddAttribute(95, "data-testid", "publish-cover-designer-card");
                    builder.AddAttribute(96, CssScope);
                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "publish-cover-page__designer-thumb");
                    builder.AddAttribute(99, CssScope);
                    if (!string.IsNullOrEmpty(_selectedCoverUrl))
                    {
                        builder.OpenElement(100, "img");
                        builder.AddAttribute(101, "src", MediaUrlResolver.Resolve(_selectedCoverUrl));
                        builder.AddAttribute(102, "alt", "");
                        builder.AddAttribute(103, CssScope);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(104, "<div class=\"publish-cover-page__designer-thumb-placeholder\" aria-hidden=\"true\" b-qi6gr83rrv></div>");
                    }
                    builder.CloseElement();
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "publish-cover-page__designer-body");
                    builder.AddAttribute(107, CssScope);
                    builder.OpenElement(108, "h2");
                    builder.AddAttribute(109, "class", "publish-page__section-title");
                    builder.AddAttribute(110, CssScope);
                    builder.AddContent(111, L["PublishCover_Designer_Title"].Value);
                    builder.CloseElement();
                    builder.OpenElement(112, "p");
                    builder.AddAttribute(113, "class", "publish-page__intro");
                    builder.AddAttribute(114, CssScope);
                    builder.AddContent(115, L["PublishCover_Designer_Desc"].Value);
                    builder.CloseElement();
                    builder.OpenElement(116, "button");
                    builder.AddAttribute(117, "class", "os-btn os-btn-primary os-btn-lg publish-cover-page__designer-cta");
                    builder.AddAttribute(118, "type", "button");
                    builder.AddAttribute(119, "data-testid", "publish-cover-designer-cta");
                    builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDesigner));
                    builder.AddAttribute(121, CssScope);
                    builder.AddContent(122, L["PublishCover_Designer_Cta"].Value);
                    builder.CloseElement();
                    builder.OpenElement(123, "p");
                    builder.AddAttribute(124, "class", "publish-cover-page__designer-unavailable");
                    builder.AddAttribute(125, "data-testid", "publish-cover-designer-unavailable");
                    builder.AddAttribute(126, CssScope);
                    builder.AddContent(127, L["PublishCover_Designer_SmallScreen"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (!string.IsNullOrEmpty(_selectedCoverUrl))
                {
                    builder.OpenElement(128, "section");
                    builder.AddAttribute(129, "class", "publish-page__section publish-cover-page__section--current");
                    builder.AddAttribute(130, CssScope);
                    builder.OpenElement(131, "h2");
                    builder.AddAttribute(132, "class", "publish-page__section-title");
                    builder.AddAttribute(133, CssScope);
                    builder.AddContent(134, L["PublishCover_CurrentCover"].Value);
                    builder.CloseElement();
                    builder.OpenElement(135, "div");
                    builder.AddAttribute(136, "class", "publish-cover-page__current");
                    builder.AddAttribute(137, CssScope);
                    builder.OpenElement(138, "img");
                    builder.AddAttribute(139, "src", MediaUrlResolver.Resolve(_selectedCoverUrl));
                    builder.AddAttribute(140, "alt", L["PublishCover_CurrentCoverAlt"].Value);
                    builder.AddAttribute(141, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (Flags.AiCoverGeneration)
                {
                    builder.OpenElement(142, "section");
                    builder.AddAttribute(143, "class", "publish-page__section");
                    builder.AddAttribute(144, "data-testid", "publish-cover-ai-section");
                    builder.AddAttribute(145, CssScope);
                    builder.OpenElement(146, "div");
                    builder.AddAttribute(147, "class", "publish-cover-page__section-head");
                    builder.AddAttribute(148, CssScope);
                    builder.OpenElement(149, "h2");
                    builder.AddAttribute(150, "class", "publish-page__section-title");
                    builder.AddAttribute(151, CssScope);
                    builder.AddContent(152, L["PublishCover_AiGeneration"].Value);
                    builder.CloseElement();
                    if (_roundsRemaining > 0)
                    {
                        builder.OpenElement(153, "span");
                        builder.AddAttribute(154, "class", "publish-cover-page__rounds-pill");
                        builder.AddAttribute(155, CssScope);
                        builder.AddContent(156, string.Format(L["PublishCover_RoundsLeft"].Value, _roundsRemaining));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(157, "span");
                        builder.AddAttribute(158, "class", "publish-cover-page__rounds-pill publish-cover-page__rounds-pill--empty");
                        builder.AddAttribute(159, CssScope);
                        builder.AddContent(160, L["PublishCover_NoRoundsLeft"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddContent(161, AiFormFieldsFragment());
                    builder.AddContent(162, AiCandidatesFragment());
                    builder.CloseElement();
                }

                if (Flags.CoverDesignerEnabled)
                {
                    builder.OpenElement(163, "details");
                    builder.AddAttribute(164, "class", "publish-page__section");
                    builder.AddAttribute(165, "data-testid", "publish-cover-upload-section");
                    builder.AddAttribute(166, CssScope);
                    builder.OpenElement(167, "summary");
                    builder.AddAttribute(168, "class", "publish-cover-page__accordion-summary");
                    builder.AddAttribute(169, CssScope);
                    builder.AddContent(170, L["PublishCover_Upload"].Value);
                    builder.CloseElement();
                    builder.OpenElement(171, "div");
                    builder.AddAttribute(172, "class", "publish-cover-page__accordion-body");
                    builder.AddAttribute(173, CssScope);
                    builder.OpenElement(174, "p");
                    builder.AddAttribute(175, "class", "publish-page__intro");
                    builder.AddAttribute(176, CssScope);
                    builder.AddContent(177, L["PublishCover_UploadDesc"].Value);
                    builder.CloseElement();
                    builder.AddContent(178, UploadBodyFragment());
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(179, "section");
                    builder.AddAttribute(180, "class", "publish-page__section");
                    builder.AddAttribute(181, CssScope);
                    builder.OpenElement(182, "h2");
                    builder.AddAttribute(183, "class", "publish-page__section-title");
                    builder.AddAttribute(184, CssScope);
                    builder.AddContent(185, L["PublishCover_Upload"].Value);
                    builder.CloseElement();
                    builder.OpenElement(186, "p");
                    builder.AddAttribute(187, "class", "publish-page__intro");
                    builder.AddAttribute(188, CssScope);
                    builder.AddContent(189, L["PublishCover_UploadDesc"].Value);
                    builder.CloseElement();
                    builder.AddContent(190, UploadBodyFragment());
                    builder.CloseElement();
                }

                if (Flags.CategoryCoverSelectionEnabled)
                {
                    if (Flags.CoverDesignerEnabled)
                    {
                        builder.OpenElement(191, "details");
                        builder.AddAttribute(192, "class", "publish-page__section");
                        builder.AddAttribute(193, "data-testid", "publish-cover-category-section");
                        // A boolean attribute: the accordion starts open only when a category
                        // cover is selected, and false omits the attribute.
                        builder.AddAttribute(194, "open", _selectedCategoryBlobName is not null);
                        builder.AddAttribute(195, CssScope);
                        builder.OpenElement(196, "summary");
                        builder.AddAttribute(197, "class", "publish-cover-page__accordion-summary");
                        builder.AddAttribute(198, CssScope);
                        builder.AddContent(199, L["PublishCover_CategoryCovers"].Value);
                        builder.CloseElement();
                        builder.OpenElement(200, "div");
                        builder.AddAttribute(201, "class", "publish-cover-page__accordion-body");
                        builder.AddAttribute(202, CssScope);
                        builder.OpenElement(203, "p");
                        builder.AddAttribute(204, "class", "publish-page__intro");
                        builder.AddAttribute(205, CssScope);
                        builder.AddContent(206, L["PublishCover_CategoryCoversDesc"].Value);
                        builder.CloseElement();
                        builder.AddContent(207, CategoryGridFragment());
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(208, "section");
                        builder.AddAttribute(209, "class", "publish-page__section");
                        builder.AddAttribute(210, "data-testid", "publish-cover-category-section");
                        builder.AddAttribute(211, CssScope);
                        builder.OpenElement(212, "h2");
                        builder.AddAttribute(213, "class", "publish-page__section-title");
                        builder.AddAttribute(214, CssScope);
                        builder.AddContent(215, L["PublishCover_CategoryCovers"].Value);
                        builder.CloseElement();
                        builder.OpenElement(216, "p");
                        builder.AddAttribute(217, "class", "publish-page__intro");
                        builder.AddAttribute(218, CssScope);
                        builder.AddContent(219, L["PublishCover_CategoryCoversDesc"].Value);
                        builder.CloseElement();
                        builder.AddContent(220, CategoryGridFragment());
                        builder.CloseElement();
                    }
                }

                // Same condition as in ContinueToAudio, so the button only appears when that
                // handler would navigate.
                if (_selectedCandidateId is not null || !string.IsNullOrEmpty(_selectedCoverUrl))
                {
                    builder.OpenElement(221, "div");
                    builder.AddAttribute(222, "class", "publish-page__actions publish-cover-page__sticky-actions");
                    builder.AddAttribute(223, CssScope);
                    builder.OpenElement(224, "button");
                    builder.AddAttribute(225, "class", "os-btn os-btn-primary os-btn-lg");
                    builder.AddAttribute(226, "type", "button");
                    builder.AddAttribute(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContinueToAudio));
                    builder.AddAttribute(228, CssScope);
                    builder.AddContent(229, L["Publish_ContinueToAudio"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (_errors.Count > 0)
                {
                    builder.OpenElement(230, "div");
                    builder.AddAttribute(231, "class", "publish-page__error-banner");
                    builder.AddAttribute(232, "role", "alert");
                    builder.AddAttribute(233, CssScope);
                    builder.OpenElement(234, "strong");
                    builder.AddAttribute(235, CssScope);
                    builder.AddContent(236, L["Publish_Errors"].Value);
                    builder.CloseElement();
                    builder.OpenElement(237, "ul");
                    builder.AddAttribute(238, CssScope);
                    // The "_general" entry is left out of the list and shown below it as a
                    // separate paragraph.
                    foreach (var entry in _errors.Where(x => x.Key != "_general"))
                    {
                        builder.OpenElement(239, "li");
                        builder.AddAttribute(240, CssScope);
                        builder.AddContent(241, entry.Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    if (_errors.TryGetValue("_general", out var generalError))
                    {
                        builder.OpenElement(242, "p");
                        builder.AddAttribute(243, CssScope);
                        builder.AddContent(244, generalError);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the draft's published category-cover suggestions as a grid of
    /// selectable cards.
    /// </summary>
    private RenderFragment CategoryGridFragment() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "publish-cover-page__grid");
        builder.AddAttribute(2, CssScope);
        foreach (var cover in _categoryCovers)
        {
            // A per-iteration copy captured by the click lambda, so each button passes its own
            // blob name.
            var c = cover;
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "publish-cover-page__card " + (_selectedCategoryBlobName == c.BlobName ? "is-selected" : ""));
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", MediaUrlResolver.Resolve(c.Url));
            builder.AddAttribute(8, "alt", L["PublishCover_CategoryCoverAlt"].Value);
            builder.AddAttribute(9, "loading", "lazy");
            builder.AddAttribute(10, CssScope);
            builder.CloseElement();
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "os-btn os-btn-outline");
            builder.AddAttribute(13, "type", "button");
            // Disabled while any save runs, so category picks, candidate picks and uploads do not
            // overlap.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseCategoryCoverAsync(c.BlobName)));
            builder.AddAttribute(15, "disabled", _saving);
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, L["PublishCover_UseThisCover"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>File picker plus inline upload error.</summary>
    private RenderFragment UploadBodyFragment() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "publish-cover-page__upload");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<InputFile>(3);
        builder.AddComponentParameter(4, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelected));
        builder.AddComponentParameter(5, "accept", ".png,.jpg,.jpeg,.webp");
        builder.AddComponentParameter(6, "disabled", _saving);
        builder.CloseComponent();
        if (_uploadError is not null)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "publish-page__field-error");
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, _uploadError);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>Tone, category-style toggle, custom text, refinement prompt and the Generate button.</summary>
    private RenderFragment AiFormFieldsFragment() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "publish-page__field");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "text");
        builder.AddAttribute(5, "class", "os-input");
        builder.AddAttribute(6, "value", _tone);
        // Updates on every keystroke without forcing a re-render from here; null input becomes an
        // empty string, never null.
        builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _tone = e.Value?.ToString() ?? string.Empty));
        builder.AddAttribute(8, "placeholder", L["PublishCover_TonePlaceholder"].Value);
        builder.AddAttribute(9, "maxlength", "120");
        builder.AddAttribute(10, "disabled", _generating);
        builder.AddAttribute(11, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "publish-page__field");
        builder.AddAttribute(14, CssScope);
        builder.OpenElement(15, "label");
        builder.AddAttribute(16, "class", "publish-cover-page__checkbox-label");
        builder.AddAttribute(17, CssScope);
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "checkbox");
        builder.AddAttribute(20, "checked", _useCategoryContext);
        // A null value counts as unchecked; any other value is cast to bool.
        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _useCategoryContext = (bool)(e.Value ?? false)));
        builder.AddAttribute(22, "disabled", _generating);
        builder.AddAttribute(23, CssScope);
        builder.CloseElement();
        builder.AddContent(24, L["PublishCover_UseCategoryStyle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "publish-page__field");
        builder.AddAttribute(27, CssScope);
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "type", "text");
        builder.AddAttribute(30, "class", "os-input");
        builder.AddAttribute(31, "value", _customText);
        builder.AddAttribute(32, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _customText = e.Value?.ToString() ?? string.Empty));
        builder.AddAttribute(33, "placeholder", L["PublishCover_CustomTextPlaceholder"].Value);
        builder.AddAttribute(34, "maxlength", "300");
        builder.AddAttribute(35, "disabled", _generating);
        builder.AddAttribute(36, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        // Refinement only makes sense once there is something to refine.
        if (_allCandidates.Count > 0)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "publish-page__field");
            builder.AddAttribute(39, CssScope);
            builder.OpenElement(40, "textarea");
            builder.AddAttribute(41, "class", "os-input");
            builder.AddAttribute(42, "rows", "3");
            builder.AddAttribute(43, "maxlength", "300");
            builder.AddAttribute(44, "value", _refinement);
            builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _refinement = e.Value?.ToString() ?? string.Empty));
            builder.AddAttribute(46, "placeholder", L["PublishCover_RefinementPlaceholder"].Value);
            builder.AddAttribute(47, "disabled", _generating);
            builder.AddAttribute(48, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Three labels: busy while generating, "Generate" when there are no candidates, and
        // "Generate more" after that.
        var generateLabel = _generating
            ? L["PublishCover_Generating"].Value
            : _allCandidates.Count == 0
                ? L["PublishCover_Generate"].Value
                : L["PublishCover_GenerateMore"].Value;

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "publish-page__actions");
        builder.AddAttribute(51, CssScope);
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "class", "os-btn os-btn-primary os-btn-lg");
        builder.AddAttribute(54, "type", "button");
        builder.AddAttribute(55, "data-testid", "publish-cover-ai-generate");
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
        // Disabled while generating or when the counter is zero or below, matching the guard at
        // the top of GenerateAsync.
        builder.AddAttribute(57, "disabled", _generating || _roundsRemaining <= 0);
        builder.AddAttribute(58, CssScope);
        builder.AddContent(59, generateLabel);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>Generated candidates grouped by round, newest round first.</summary>
    private RenderFragment AiCandidatesFragment() => builder =>
    {
        // The empty note is skipped while generating because the skeleton section already fills
        // that space.
        if (_allCandidates.Count == 0 && !_generating)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "publish-page__section");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "publish-cover-page__empty");
            builder.AddAttribute(5, CssScope);
            builder.AddContent(6, L["PublishCover_NoCandidatesYet"].Value);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Grouping keeps earlier rounds selectable; rounds are ordered by round number, highest
        // first. Cards within a round keep the server's order.
        foreach (var round in _allCandidates.GroupBy(c => c.Round).OrderByDescending(g => g.Key))
        {
            builder.OpenElement(7, "section");
            builder.AddAttribute(8, "class", "publish-page__section");
            builder.AddAttribute(9, CssScope);
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "publish-cover-page__round-header");
            builder.AddAttribute(12, CssScope);
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "publish-cover-page__round-badge");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, string.Format(L["PublishCover_RoundBadge"].Value, round.Key));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "publish-cover-page__grid");
            builder.AddAttribute(19, CssScope);
            foreach (var candidate in round)
            {
                // A local copy so each Choose button's lambda captures its own id.
                var candidateId = candidate.Id;
                var isSelected = _selectedCandidateId == candidateId;
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "publish-cover-page__card " + (isSelected ? "is-selected" : ""));
                builder.AddAttribute(22, CssScope);
                builder.OpenElement(23, "img");
                builder.AddAttribute(24, "src", MediaUrlResolver.Resolve(candidate.BlobUrl));
                builder.AddAttribute(25, "alt", L["PublishCover_CoverCandidateAlt"].Value);
                builder.AddAttribute(26, CssScope);
                builder.CloseElement();
                if (isSelected)
                {
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "publish-cover-page__selected-overlay");
                    builder.AddAttribute(29, CssScope);
                    // Markup content, so the check mark is written as-is next to the localized
                    // label.
                    builder.AddMarkupContent(30, "✓ ");
                    builder.AddContent(31, L["PublishCover_Selected"].Value);
                    builder.CloseElement();
                }
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "class", "os-btn os-btn-outline");
                builder.AddAttribute(34, "type", "button");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(candidateId)));
                builder.AddAttribute(36, "disabled", _saving);
                builder.AddAttribute(37, CssScope);
                builder.AddContent(38, L["PublishCover_Choose"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    };

    // Internal state — the flow's state machine is local to this component.
    private StoryDetailDto? _draft;
    private string _tone = string.Empty;
    private string _refinement = string.Empty;
    private string _customText = string.Empty;
    private List<CoverCandidateDto> _allCandidates = new();
    private Dictionary<string, string> _errors = new();

    /// <summary>
    /// "Use category cover style" toggle, sent with each generate request.
    /// </summary>
    private bool _useCategoryContext;

    private int _roundsRemaining;
    private bool _generating;
    private bool _saving;
    private string? _error;
    private string? _selectedCoverUrl;
    private int? _selectedCandidateId;

    /// <summary>
    /// Blob name of the selected category cover, or null for AI candidates.
    /// Used by the render to toggle the "selected" card style without a
    /// separate boolean per category card.
    /// </summary>
    private string? _selectedCategoryBlobName;

    /// <summary>BYOC cover-upload error text (null when no error). Shown
    /// inline under the upload control; cleared at the start of the next upload.</summary>
    private string? _uploadError;

    /// <summary>Published category covers for the story's category.</summary>
    private List<CategoryCoverDto> _categoryCovers = new();

    /// <summary>
    /// True while the cover currently being generated is one the SERVER
    /// kicked off automatically rather than a round the author started by hand.
    ///
    /// <para>
    /// Set when the initial ensure call enqueues a round, and from
    /// <c>CurrentRoundIsAutomatic</c> whenever a poll or initial load reports
    /// an in-flight job. While true, the first ready candidate is picked
    /// automatically — unless the author already picked or claimed a cover.
    /// A manual Generate clears it, and it is cleared once an automatic pick
    /// has been made.
    /// </para>
    /// </summary>
    private bool _autoRoundInFlight;

    /// <summary>
    /// True once the author has explicitly claimed the cover (taken from the
    /// draft on load, or set after a category-cover pick or an upload).
    /// While true, no automatic candidate is ever picked over it.
    /// </summary>
    private bool _authorHasClaimedCover;

    /// <summary>
    /// Single-flight guard for <see cref="PollOnceAsync"/>. The poll timer can
    /// fire while an earlier GET is still in flight; without this guard two
    /// requests interleave, the later-received one can carry staler data, and
    /// candidate cards flicker as <c>StateHasChanged</c> re-renders under
    /// concurrent writes to <c>_allCandidates</c>. A poll that arrives while
    /// another is in flight exits immediately.
    /// </summary>
    private bool _pollTickInFlight;

    /// <summary>Poll timer — fires every 2 s while <see cref="_generating"/>.</summary>
    private Timer? _pollTimer;

    /// <summary>Cancellation token for the in-flight poll timer.</summary>
    private CancellationTokenSource? _pollCts;

    /// <summary>When polling started — used to enforce <see cref="PollMaxSeconds"/>.</summary>
    private DateTime _pollStartedUtc;

    /// <summary>Poll cadence in milliseconds.</summary>
    private const int PollIntervalMs = 2000;

    /// <summary>Hard ceiling on polling duration.</summary>
    private const int PollMaxSeconds = 300;

    /// <summary>True once the initial draft GET has been attempted (see <see cref="OnInitializedAsync"/>).</summary>
    private bool _draftLoadAttempted;

    /// <summary>
    /// Any exception other than ObjectDisposedException is logged and turned into null, which the
    /// page renders as "draft unavailable". ObjectDisposedException propagates to the caller.
    /// </summary>
    private async Task<StoryDetailDto?> TryLoadDraftAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            return await ApiClient.GetDraftAsync(Id);
        }
        catch (Exception ex) when (ex is not ObjectDisposedException)
        {
            Logger.LogWarning(
                ex,
                "PublishCover: draft load threw draftId={DraftId}.",
                Id);
            return null;
        }
        finally
        {
            // Set in finally, so the unavailable panel replaces the loading text after success, a
            // null result and a caught exception alike.
            _draftLoadAttempted = true;
        }
    }

    /// <summary>
    /// Retry button handler for <see cref="PublishDraftUnavailable"/> — resets
    /// the attempted flag so the page renders its loading state again, then
    /// re-runs the initializer.
    /// </summary>
    private async Task RetryLoadDraftAsync()
    {
        // Resetting the flag before the re-render shows the loading text while the retry runs.
        // OnInitializedAsync then re-runs every load step, including the ensure call.
        _draftLoadAttempted = false;
        StateHasChanged();
        await OnInitializedAsync();
    }

    // -- Initial load + rounds remaining -----------------------------------

    /// <summary>
    /// Loads the draft and any previously-generated candidates so the user
    /// can come back to an in-progress wizard without losing work.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!AuthState.IsLoggedIn) return;

        _draft = await TryLoadDraftAsync();
        if (_draft is null) return;

        // If a previous visit set a cover (current cover still in place), restore
        // it as the currently selected URL so the user sees the chosen image
        // even before clicking another one.
        if (!string.IsNullOrWhiteSpace(_draft.CoverUrl))
        {
            _selectedCoverUrl = _draft.CoverUrl;
        }

        // Seed the automatic cover unless the author already chose one. When
        // the server enqueues a round, the page starts in its generating state;
        // a null return simply leaves the page in its manual-generation state.
        _authorHasClaimedCover = _draft.CoverIsAuthorChosen;
        // Only a draft whose cover the author has not chosen asks the server to seed an automatic
        // round. When a round is enqueued, the page goes straight into its generating state with
        // the auto-pick window open.
        if (!_authorHasClaimedCover)
        {
            var ensure = await ApiClient.EnsureDraftCoverAsync(Id);
            if (ensure?.Enqueued == true)
            {
                _generating = true;
                _autoRoundInFlight = true;
                StartPolling();
            }
        }

        // This runs after the ensure call, so its IsGenerating and round-origin values replace the
        // ones set just above. If it returns null, the ensure flags stay in force.
        var result = await ApiClient.GetDraftCoversAsync(Id);
        if (result is not null)
        {
            _allCandidates = result.Candidates.ToList();
            _roundsRemaining = result.RoundsRemaining;
            _generating = result.IsGenerating;
            _error = DescribeLastError(result.LastError);

            // Adopt the server's round-origin hint when a round is already in
            // flight.
            if (result.IsGenerating)
            {
                // A round started on an earlier visit by hand reports false here, which keeps
                // auto-pick off for it.
                _autoRoundInFlight = result.CurrentRoundIsAutomatic == true;
            }

            // Sync selection with what's currently on the draft.
            if (_selectedCandidateId is null)
            {
                // Re-selects a draft cover that matches a ready candidate, going through the
                // server again. The first candidate whose URL matches wins, and a failure only
                // sets the error banner.
                var match = _allCandidates.FirstOrDefault(c => c.BlobUrl == _selectedCoverUrl && c.HasDesign);
                if (match is not null)
                {
                    await ChooseAsync(match.Id);
                }
            }

            // Find the matching candidate id by URL so the grid shows the
            // correct "selected" chip on return visits.
            var matchedCandidate = _allCandidates.FirstOrDefault(c => c.BlobUrl == _selectedCoverUrl);
            // Marks the candidate chip even when the match has no design yet, so the grid shows
            // the right card as selected on return visits.
            if (matchedCandidate is not null)
            {
                _selectedCandidateId = matchedCandidate.Id;
            }

            // If a round is still running when we land here, start the local
            // poll loop.
            if (_generating)
            {
                // Can be a second StartPolling after the ensure branch. That only restarts the
                // timer and its 300 s budget.
                StartPolling();
            }
        }

        // Load category cover suggestions.
        var categoryResult = await ApiClient.GetCategoryCoversAsync(Id);
        if (categoryResult is not null)
        {
            _categoryCovers = categoryResult.Covers.ToList();
            // Sync selection: if the draft's current cover matches a
            // category cover URL, restore the selected blob name.
            if (_selectedCandidateId is null)
            {
                var match = _categoryCovers.FirstOrDefault(c => c.Url == _selectedCoverUrl);
                if (match is not null)
                {
                    _selectedCategoryBlobName = match.BlobName;
                }
            }
        }
    }

    // -- Generate (kicks off a candidate round) ----------------------------

    /// <summary>
    /// Submits the optional tone/refinement/custom-text prompts and (when
    /// rounds remain) triggers a new candidate round on the backend. The
    /// button disables itself when the local rounds counter has hit zero.
    ///
    /// <para>Non-blocking: the request only enqueues the round; this method
    /// flips the "generating" state and kicks off the poll loop, which picks
    /// up the candidates as they land.</para>
    /// </summary>
    private async Task GenerateAsync()
    {
        // Guards against double clicks and against running out of rounds. The button is disabled
        // for the same conditions, but the handler does not rely on that.
        if (_draft is null || _roundsRemaining <= 0 || _generating) return;

        _error = null;
        _generating = true;
        // The author started this round by hand: nothing this round produces
        // is picked automatically.
        _autoRoundInFlight = false;
        await InvokeAsync(StateHasChanged);
        _ = AuthState.IsLoggedIn;
        var response = await ApiClient.GenerateDraftCoversAsync(
            Id,
            tone: string.IsNullOrWhiteSpace(_tone) ? null : _tone,
            refinement: string.IsNullOrWhiteSpace(_refinement) ? null : _refinement,
            useCategoryContext: _useCategoryContext,
            customText: string.IsNullOrWhiteSpace(_customText) ? null : _customText);

        if (response is null)
        {
            // No round was enqueued, so the generating state is rolled back and polling is never
            // started.
            _generating = false;
            _error = L["PublishCover_GenerationError"];
            Logger.LogWarning(
                "PublishCover.GenerateAsync: GenerateDraftCoversAsync returned null for draft {DraftId} (check WebBearerTokenHandler for a 401).",
                Id);
            await InvokeAsync(StateHasChanged);
            return;
        }

        // Update the rounds counter and clear the refinement prompt for a
        // fresh round.
        _roundsRemaining = response.RoundsRemaining;
        _refinement = string.Empty;

        // Start polling now; candidate cards appear inline as they are written.
        StartPolling();
        await InvokeAsync(StateHasChanged);
    }

    // -- Polling for round progress -----------------------------------------

    /// <summary>
    /// Starts (or restarts) the poll timer that refreshes the candidate list
    /// every <see cref="PollIntervalMs"/> while a round is generating.
    /// </summary>
    private void StartPolling()
    {
        // Disposing the old timer and cancelling its source first means at most one timer is ever
        // live. A second StartPolling, as OnInitializedAsync can make, only restarts the loop and
        // its time budget.
        StopPolling();
        _pollStartedUtc = DateTime.UtcNow;
        _pollCts = new CancellationTokenSource();
        // dueTime equals the period, so the first poll fires 2 s after start rather than at once.
        // The callback is an async lambda passed as a TimerCallback, so its exceptions are not
        // observed by the timer; PollOnceAsync catches everything itself.
        _pollTimer = new Timer(
            async _ => await PollOnceAsync(),
            state: null,
            dueTime: PollIntervalMs,
            period: PollIntervalMs);
    }

    private void StopPolling()
    {
        // The timer is disposed before the source is cancelled, so no new tick is queued against a
        // source that is about to be disposed. A tick already running still holds its own
        // reference.
        _pollTimer?.Dispose();
        _pollTimer = null;
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        _pollCts = null;
    }

    /// <summary>
    /// Runs on a timer thread, not the renderer's, so every re-render goes through InvokeAsync.
    /// Each tick replaces the candidate list, rounds counter, generating flag and error with the
    /// server's snapshot. It may auto-pick one candidate, and stops the timer when a round ends or
    /// the time budget runs out.
    /// </summary>
    private async Task PollOnceAsync()
    {
        // Capture-then-use the CancellationTokenSource locally. StopPolling can
        // null-out _pollCts at any moment; reading the field across an await
        // races the cancel path.
        var cts = _pollCts;
        if (cts is null || cts.IsCancellationRequested) return;

        // Single-flight guard: if a previous poll is still in flight, drop this
        // tick so two GETs never race and re-render candidate cards under
        // concurrent writes to _allCandidates.
        if (_pollTickInFlight) return;
        // The flag is set before the first await, so a second timer callback that lands during the
        // GET sees it and returns.
        _pollTickInFlight = true;

        try
        {
            _ = AuthState.IsLoggedIn;
            var list = await ApiClient.GetDraftCoversAsync(Id, cts.Token);
            // Polling was stopped or restarted while the GET was out, so this response belongs to
            // a cancelled loop. It is dropped without touching state; the finally block still
            // clears the guard.
            if (cts.IsCancellationRequested) return;

            if (list is not null)
            {
                _allCandidates = list.Candidates.ToList();
                _roundsRemaining = list.RoundsRemaining;

                // The state from before this tick is kept so the "round just finished" transition
                // can be detected further down. Comparing after the assignment would always see
                // the new value.
                var wasGenerating = _generating;
                _generating = list.IsGenerating;
                _error = DescribeLastError(list.LastError);

                // Keep tracking the server's round-origin hint while a round
                // runs.
                if (list.IsGenerating)
                {
                    // The hint is only read while the server reports a round running. Once the
                    // round ends, the last value stays, so a candidate that became ready on the
                    // final tick can still be auto-picked below.
                    _autoRoundInFlight = list.CurrentRoundIsAutomatic == true;
                }

                // Auto-select the first ready candidate of an automatic round,
                // but only while nothing is selected yet and the author has not
                // claimed the cover — re-checked on every tick, so a manual pick
                // always wins.
                if (_autoRoundInFlight && _selectedCandidateId is null && !_authorHasClaimedCover)
                {
                    // Only candidates with HasDesign count as ready. The first one in server order
                    // wins, whichever round it belongs to.
                    var ready = _allCandidates.FirstOrDefault(c => c.HasDesign);
                    if (ready is not null)
                    {
                        // Close the window before selecting, so the rule fires
                        // at most once even if the selection fails.
                        _autoRoundInFlight = false;
                        // ChooseAsync awaits a server call while the guard is held, so no other
                        // tick can start during the selection.
                        await ChooseAsync(ready.Id);
                    }
                }

                // Once the round finishes, stop polling; the grid shows the
                // final state. When the round failed, surface the error.
                if (wasGenerating && !_generating)
                {
                    // Only the true-to-false transition stops the timer. A tick that starts with
                    // nothing generating leaves the timer running until the time budget check
                    // below.
                    StopPolling();
                    if (!string.IsNullOrEmpty(list.LastError))
                    {
                        // Map raw backend error strings to user-friendly copy.
                        _error = list.LastError == "The image service is busy right now. This round was not counted; please try again in a minute."
                            ? L["PublishCover_GenerationBusy"]
                            : string.Format(L["PublishCover_GenerationFailed"].Value, list.LastError);
                    }
                }
            }

            // Bounded polling budget — past the cap, stop polling silently.
            var pollElapsed = DateTime.UtcNow - _pollStartedUtc;
            if (pollElapsed.TotalSeconds > PollMaxSeconds && _generating)
            {
                StopPolling();
            }

            // Runs even when the GET returned null, so a failed fetch still re-renders the current
            // state.
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // Polling failures are non-fatal. The finally block below clears
            // the single-flight guard so a transient failure does not
            // permanently halt polling.
        }
        finally
        {
            // Cleared in finally, so an exception or an early return for cancellation never leaves
            // later ticks blocked.
            _pollTickInFlight = false;
        }
    }

    /// <summary>
    /// Disposes the poll timer when the user navigates away from the page.
    /// Ensures we don't leak background timers after unmount.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        // Stops the timer and cancels any in-flight poll GET so no callback keeps calling
        // StateHasChanged on a component that has gone away.
        StopPolling();
        return ValueTask.CompletedTask;
    }

    // -- Pick a candidate --------------------------------------------------

    /// <summary>
    /// Marks the selected candidate as the new cover — the server returns the
    /// canonical URL. On success the user can press "Continue" to the audio step.
    /// </summary>
    private async Task ChooseAsync(int candidateId)
    {
        if (_draft is null) return;

        _error = null;
        _saving = true;
        await InvokeAsync(StateHasChanged);

        _ = AuthState.IsLoggedIn;
        var newUrl = await ApiClient.SelectDraftCoverAsync(Id, candidateId);

        // Cleared before the result is checked, so both the success path and the error path
        // re-enable the Choose buttons.
        _saving = false;

        if (string.IsNullOrEmpty(newUrl))
        {
            _error = L["PublishCover_SelectError"];
            Logger.LogWarning(
                "PublishCover.ChooseAsync: SelectDraftCoverAsync returned null for draft {DraftId} candidate {CandidateId} (check WebBearerTokenHandler for a 401).",
                Id,
                candidateId);
            await InvokeAsync(StateHasChanged);
            return;
        }

        // The server returns the canonical URL, which may differ from the candidate's BlobUrl and
        // is stored as returned. Picking a candidate does not set _authorHasClaimedCover, so only
        // uploads and category picks block a later auto-pick.
        _selectedCoverUrl = newUrl;
        _selectedCandidateId = candidateId;
        // An AI candidate and a category cover are never shown as selected at the same time.
        _selectedCategoryBlobName = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Selects a cover from the category's published cover suggestions. On
    /// success the draft's cover is re-pointed at the category cover.
    /// </summary>
    private async Task ChooseCategoryCoverAsync(string blobName)
    {
        if (_draft is null) return;

        _error = null;
        _saving = true;
        await InvokeAsync(StateHasChanged);

        _ = AuthState.IsLoggedIn;
        var newUrl = await ApiClient.SetCategoryCoverAsync(Id, blobName);

        // Any null or empty URL from the server counts as failure. On failure the previous
        // selection is left untouched.
        if (!string.IsNullOrEmpty(newUrl))
        {
            _selectedCoverUrl = newUrl;
            _selectedCandidateId = null;
            _selectedCategoryBlobName = blobName;
            // Category covers count as an explicit author selection: no
            // generated candidate may flip what the author picked.
            _authorHasClaimedCover = true;
        }
        else
        {
            _error = L["PublishCover_SelectError"];
            Logger.LogWarning(
                "PublishCover.ChooseCategoryCoverAsync: SetCategoryCoverAsync returned null for draft {DraftId} blob {BlobName} (check WebBearerTokenHandler for a 401).",
                Id,
                blobName);
        }

        _saving = false;
        await InvokeAsync(StateHasChanged);
    }

    // -- Self-upload (BYOC) --------------------------------------------------

    /// <summary>
    /// Handles the <see cref="InputFile.OnChange"/> event when the author
    /// picks an image to upload. Reads the browser file into a seekable
    /// buffer and forwards it to the API. Files over 5 MB are rejected
    /// client-side with a friendly error rather than a generic failure.
    /// </summary>
    private async Task HandleFileSelected(InputFileChangeEventArgs e)
    {
        if (_draft is null) return;

        _uploadError = null;
        var file = e.File;

        // Client-side size guard — surface a friendly message before paying
        // the round-trip.
        if (file.Size > 5_242_880)
        {
            _uploadError = L["PublishCover_FileTooLarge"];
            return;
        }

        _saving = true;
        await InvokeAsync(StateHasChanged);
        _ = AuthState.IsLoggedIn;

        CoverUploadResult response;
        try
        {
            // Buffer the browser file into a seekable stream.
            using var buffered = new MemoryStream();
            // Uses the same 5 MB cap as the size check above, so a file that passes the check is
            // not rejected by the stream's own limit.
            await using (var sourceStream = file.OpenReadStream(maxAllowedSize: 5_242_880))
            {
                await sourceStream.CopyToAsync(buffered);
            }
            buffered.Position = 0;

            response = await ApiClient.UploadCoverAsync(Id, buffered, file.Name);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(
                ex,
                "PublishCover.HandleFileSelected: buffering the browser file failed for draft {DraftId} file {FileName} type={ExceptionType}.",
                Id,
                file.Name,
                ex.GetType().Name);
            // Any read or upload exception becomes a synthetic result with code "unexpected" and
            // status 0. That maps to the storage message and adds no auth hint to the log.
            response = new CoverUploadResult(null, "unexpected", 0);
        }
        finally
        {
            // Runs whether the upload succeeded or threw, so the picker is never left disabled.
            _saving = false;
        }

        // A non-null URL is the only success signal; ErrorCode and StatusCode are consulted only
        // when it is null.
        if (response.CoverUrl is not null)
        {
            _selectedCoverUrl = response.CoverUrl;
            _selectedCandidateId = null;
            _selectedCategoryBlobName = null;
            // Author claimed the cover (BYOC upload): no automatic candidate
            // may flip over it.
            _authorHasClaimedCover = true;
        }
        else
        {
            _uploadError = UploadErrorMessage(response);
            // Log enough that upload failures are diagnosable without
            // DevTools: which draft, which file, and what was reported.
            Logger.LogWarning(
                "PublishCover.HandleFileSelected: UploadCoverAsync failed for draft {DraftId} file {FileName} error={ErrorCode} status={Status}.{AuthHint}",
                Id,
                file.Name,
                response.ErrorCode,
                response.StatusCode,
                BearerHintFor(response.StatusCode));
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Trace-only suffix for upload warnings: distinguishes "auth-rejected —
    /// check the WebBearerTokenHandler" from a genuine contract error.
    /// </summary>
    private static string BearerHintFor(int statusCode) =>
        statusCode is 401 or 403
            ? " Auth-rejected — check WebBearerTokenHandler (no token reached the API)."
            : string.Empty;

    private string UploadErrorMessage(CoverUploadResult result)
    {
        // Check HTTP status first: if the backend returned 401/403 (stale
        // session), tell the author to sign in again instead of blaming
        // their file.
        if (result.StatusCode is 401 or 403)
        {
            return L["PublishCover_UploadError_Session"];
        }

        // Unknown or null codes fall through to the generic upload-failed text. "storage_error"
        // and the local "unexpected" share one message.
        return result.ErrorCode switch
        {
            "file_too_large" => L["PublishCover_UploadError_TooLarge"],
            "invalid_format" => L["PublishCover_UploadError_Format"],
            "image_too_small" => L["PublishCover_UploadError_TooSmall"],
            "image_too_large" => L["PublishCover_UploadError_TooLarge_Pixels"],
            "cover_blocked_by_content_safety" => L["PublishCover_UploadError_ContentBlocked"],
            "not_a_draft" => L["PublishCover_UploadError_NotDraft"],
            "storage_error" or "unexpected" => L["PublishCover_UploadError_Storage"],
            "network" => L["PublishCover_UploadError_Network"],
            _ => L["PublishCover_UploadFailed"],
        };
    }

    /// <summary>
    /// Navigates to the audio step once a cover (already saved server-side)
    /// is selected; does nothing when no cover is selected.
    /// </summary>
    private void ContinueToAudio()
    {
        if (_draft is null) return;
        // Mirrors the render condition for the Continue button, so the handler refuses to navigate
        // without a selection even if it is invoked some other way.
        if (_selectedCandidateId is null && string.IsNullOrEmpty(_selectedCoverUrl)) return;
        // Uses the loaded draft's Id rather than the route parameter; the Back and Designer links
        // use the route parameter.
        Navigation.NavigateTo($"/write/{_draft.Id}/publish/audio");
    }

    /// <summary>Returns to the wizard's Details step.</summary>
    private void BackToDetails() => Navigation.NavigateTo($"/write/{Id}/publish");

    /// <summary>
    /// Opens the cover composer (<c>/write/{id}/publish/cover/designer</c>).
    /// The button is only rendered when <c>Flags.CoverDesignerEnabled</c> is on.
    /// </summary>
    private void OpenDesigner()
    {
        _ = AuthState.IsLoggedIn;
        Navigation.NavigateTo($"/write/{Id}/publish/cover/designer");
    }
}
