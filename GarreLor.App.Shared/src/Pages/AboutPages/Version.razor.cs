/*
 * Renders the about/version page by hand into a render tree. It emits sharing metadata, a hero
 * linking back to /about, and sections for app build details, the runtime, backend services (staff
 * only), bundled libraries and open-source credits. Local version info is read once in
 * OnInitialized, so every render can use it. Service versions are fetched after the first render
 * and kept in _services, where null means still loading. Small local helpers write repeated markup
 * shapes, and each claims a fixed block of sequence numbers, so callers space their calls apart.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.AboutPages;

[Route("/about/version")]
public class Version : ComponentBase
{
	[Inject] private IShareUrlService ShareUrls { get; set; } = null!;
	[Inject] private IStringLocalizer<VersionResource> L { get; set; } = null!;
	[Inject] private IAuthState AuthState { get; set; } = null!;
	[Inject] private IGarreLorApiClient Api { get; set; } = null!;
	[Inject] private IAppVersionService VersionService { get; set; } = null!;
	
	[Inject] private NavigationManager Navigation { get; set; } = null!;

	/// <summary>
	/// Set in OnInitialized, which the framework runs before the first render, so BuildRenderTree
	/// never sees the null-forgiving default.
	/// </summary>
	private AppVersionInfo _info = null!;
	/// <summary>
	/// Null while the fetch is pending or for non-staff users; an empty list means the call
	/// returned no services.
	/// </summary>
	private IReadOnlyList<ServiceVersionDto>? _services;

	/// <summary>
	/// Sequence numbers are literal and fixed per call site so the renderer's diff can match frames
	/// between renders. A helper called with sequence n uses n through n+6, which is why
	/// consecutive helper calls are spaced seven apart, for example 34, 41, 48.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		string Text(string key) => L[key];

		// Writes the section's h2 heading but leaves the section element open. The caller adds the
		// body and must issue the matching CloseElement after it.
		void OpenSection(int sequence, string headingId, string headingKey)
		{
			builder.OpenElement(sequence, "section");
			builder.AddAttribute(sequence + 1, "class", "os-page__section");
			builder.AddAttribute(sequence + 2, "aria-labelledby", headingId);
			builder.OpenElement(sequence + 3, "h2");
			builder.AddAttribute(sequence + 4, "id", headingId);
			builder.AddAttribute(sequence + 5, "class", "os-page__section-heading");
			builder.AddContent(sequence + 6, Text(headingKey));
			builder.CloseElement();
		}

		// Without a testId this uses offsets 0–2. With one it uses 0–3, because the data-testid
		// attribute has to be added before the element's content.
		void BodyText(int sequence, string key, string? testId = null)
		{
			builder.OpenElement(sequence, "p");
			builder.AddAttribute(sequence + 1, "class", "os-page__body-text");
			if (testId is null)
			{
				builder.AddContent(sequence + 2, Text(key));
			}
			else
			{
				builder.AddAttribute(sequence + 2, "data-testid", testId);
				builder.AddContent(sequence + 3, Text(key));
			}
			builder.CloseElement();
		}

		// Writes a list item shaped as a bold localized label, a dash, then the value in a span
		// tagged with testId. The value is taken as object so strings and other types share one
		// helper.
		void Field(int sequence, string labelKey, string testId, object? value)
		{
			builder.OpenElement(sequence, "li");
			builder.OpenElement(sequence + 1, "strong");
			builder.AddContent(sequence + 2, Text(labelKey));
			builder.CloseElement();
			builder.AddMarkupContent(sequence + 3, " — ");
			builder.OpenElement(sequence + 4, "span");
			builder.AddAttribute(sequence + 5, "data-testid", testId);
			builder.AddContent(sequence + 6, value);
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.OpenComponent<OpenGraphTags>(0);
		builder.AddComponentParameter(1, "Title", Text("Version_MetaTitle"));
		builder.AddComponentParameter(2, "Description", Text("Version_MetaDescription"));
		// The canonical page URL is made absolute from the same relative route the JSON-LD
		// document uses.
		builder.AddComponentParameter(3, "PageUrl", ShareUrls.BuildAbsoluteUrl("/about/version"));
		builder.AddComponentParameter(4, "JsonLdDocument", SchemaOrgBuilder.BuildAboutDocument(ShareUrls, "/about/version", Text("Version_Title"), Text("Version_Subtitle"), null, "About", "/about"));
		// Tells crawlers not to index this page while still following its links.
		builder.AddComponentParameter(5, "RobotsDirective", "noindex,follow");
		builder.CloseComponent();
		builder.AddMarkupContent(6, "\r\n\r\n");

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "os-page");
		builder.AddAttribute(9, "data-testid", "version-page");

		// The fragment writes into the builder PageHero supplies, and its sequences 14–19 fill the
		// gap left after the hero's parameter at 13.
		RenderFragment breadcrumb = crumb =>
		{
			crumb.OpenElement(14, "a");
			crumb.AddAttribute(15, "class", "page-hero__back");
			crumb.AddAttribute(16, "href", "/about");
			crumb.AddAttribute(17, "data-testid", "version-back");
			crumb.AddMarkupContent(18, "← ");
			crumb.AddContent(19, Text("Version_BackToAbout"));
			crumb.CloseElement();
		};

		builder.OpenComponent<PageHero>(10);
		builder.AddComponentParameter(11, "Title", Text("Version_Title"));
		builder.AddComponentParameter(12, "Description", Text("Version_Subtitle"));
		builder.AddAttribute(13, "Breadcrumb", breadcrumb);
		builder.CloseComponent();
		builder.AddMarkupContent(20, "\r\n\r\n    ");

		builder.OpenElement(21, "div");
		builder.AddAttribute(22, "class", "os-page__content");

		OpenSection(23, "version-app-heading-v2", "Version_AppSection");
		builder.AddMarkupContent(30, "\r\n            ");
		builder.OpenElement(31, "ul");
		builder.AddAttribute(32, "class", "os-page__list");
		builder.AddAttribute(33, "data-testid", "version-app-fields");
		Field(34, "Version_Field_AppVersion", "version-app-version", _info.AppVersion);
		// The build row is omitted when the value is null or empty; the version, environment and
		// platform rows always render.
		if (!string.IsNullOrEmpty(_info.AppBuild))
		{
			Field(41, "Version_Field_AppBuild", "version-app-build", _info.AppBuild);
		}
		Field(48, "Version_Field_Environment", "version-environment", _info.Environment);
		builder.AddMarkupContent(55, "\r\n                ");
		Field(56, "Version_Field_Platform", "version-platform", _info.Platform);
		if (_info.BuildTimestamp is { } builtAt)
		{
			// The "u" format gives the universal sortable form, yyyy-MM-dd HH:mm:ssZ.
			Field(63, "Version_Field_BuildTimestamp", "version-build-timestamp", builtAt.ToString("u"));
		}
		builder.CloseElement();
		// Closes the list, then the section opened by OpenSection.
		builder.CloseElement();
		builder.AddMarkupContent(70, "\r\n\r\n        \r\n        ");

		OpenSection(71, "version-runtime-heading-v2", "Version_RuntimeSection");
		builder.AddMarkupContent(78, "\r\n            ");
		builder.OpenElement(79, "ul");
		builder.AddAttribute(80, "class", "os-page__list");
		Field(81, "Version_Field_Runtime", "version-runtime", _info.RuntimeVersion);
		builder.AddMarkupContent(88, "\r\n                ");
		Field(89, "Version_Field_OperatingSystem", "version-os", _info.OperatingSystem);
		builder.CloseElement();
		builder.CloseElement();

		// Non-staff users get no services section at all, matching OnAfterRenderAsync, which skips
		// the fetch for them.
		if (AuthState.IsStaff)
		{
			OpenSection(96, "version-services-heading-v2", "Version_ServicesSection");
			builder.AddMarkupContent(103, "\r\n                ");
			BodyText(104, "Version_ServicesIntro");
			// Shows the loading text until OnAfterRenderAsync assigns _services and requests
			// another render.
			if (_services == null)
			{
				BodyText(107, "Version_ServicesLoading", "version-services-loading");
			}
			else if (_services.Count == 0)
			{
				BodyText(111, "Version_ServicesEmpty", "version-services-empty");
			}
			else
			{
				builder.OpenElement(115, "ul");
				builder.AddAttribute(116, "class", "os-page__list");
				builder.AddAttribute(117, "data-testid", "version-services-list");
				// No key is set on these items, so later renders match them by position; the loop
				// reuses the same sequence numbers for every item.
				foreach (var service in _services)
				{
					builder.OpenElement(118, "li");
					builder.OpenElement(119, "strong");
					builder.AddContent(120, service.ServiceName);
					builder.CloseElement();
					builder.AddMarkupContent(121, " — ");
					builder.OpenElement(122, "span");
					builder.AddContent(123, service.Version);
					builder.CloseElement();
					builder.AddMarkupContent(124, "\r\n                                ");
					builder.OpenElement(125, "span");
					builder.AddAttribute(126, "class", "version-page__booted");
					builder.AddContent(127, "(");
					builder.AddContent(128, service.BootedAtUtc.ToString("u"));
					builder.AddContent(129, ")");
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			// Closes the services section opened above; it sits inside the staff check so it pairs
			// with that OpenSection only.
			builder.CloseElement();
		}

		OpenSection(130, "version-libs-heading-v2", "Version_LibrariesSection");
		builder.AddMarkupContent(137, "\r\n            ");
		BodyText(138, "Version_LibrariesIntro");
		// An empty library list shows a tagged message instead of an empty ul.
		if (_info.Libraries.Count == 0)
		{
			BodyText(141, "Version_NoLibraries", "version-no-libraries");
		}
		else
		{
			builder.OpenElement(145, "ul");
			builder.AddAttribute(146, "class", "os-page__list");
			builder.AddAttribute(147, "data-testid", "version-library-list");
			foreach (var library in _info.Libraries)
			{
				builder.OpenElement(148, "li");
				builder.OpenElement(149, "strong");
				builder.AddContent(150, library.Name);
				builder.CloseElement();
				builder.AddMarkupContent(151, " — ");
				builder.AddContent(152, library.Version);
				builder.CloseElement();
			}
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddMarkupContent(153, "\r\n\r\n        ");

		OpenSection(154, "version-oss-heading-v2", "Version_OssSection");
		builder.AddMarkupContent(161, "\r\n            ");
		BodyText(162, "Version_OssIntro");
		builder.AddMarkupContent(165, "\r\n            ");
		builder.OpenElement(166, "ul");
		builder.AddAttribute(167, "class", "os-page__list");
		builder.AddAttribute(168, "data-testid", "version-oss-list");
		// The credits list comes from OpenSourceCredits.All and renders for every visitor.
		foreach (var credit in OpenSourceCredits.All)
		{
			builder.OpenElement(169, "li");
			builder.OpenElement(170, "a");
			builder.AddAttribute(171, "href", credit.Url);
			builder.AddAttribute(172, "target", "_blank");
			// noopener denies the new tab a reference back to this window, and noreferrer also
			// omits the Referer header.
			builder.AddAttribute(173, "rel", "noopener noreferrer");
			builder.AddContent(174, credit.Name);
			builder.CloseElement();
			builder.AddMarkupContent(175, "\r\n                        — ");
			builder.OpenElement(176, "span");
			builder.AddContent(177, credit.License);
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddMarkupContent(178, "\r\n            ");
		BodyText(179, "Version_OssThanks");
		builder.CloseElement();

		// Closes the os-page__content div, then the outer os-page div; the open and close counts
		// must stay balanced.
		builder.CloseElement();
		builder.CloseElement();
	}

	protected override void OnInitialized()
	{
		_info = VersionService.Get();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// The fetch happens at most once per component instance, on the first render, and only for
		// staff.
		if (!firstRender || !AuthState.IsStaff)
		{
			return;
		}

		_ = AuthState.IsLoggedIn;
		var versions = await Api.GetServiceVersionsAsync();
		// A null response becomes an empty array so the page shows the empty message instead of
		// staying on loading.
		_services = versions ?? Array.Empty<ServiceVersionDto>();
		// Finishing OnAfterRenderAsync does not re-render by itself. StateHasChanged queues the
		// render that shows the fetched services, and InvokeAsync runs it on the renderer's
		// dispatcher.
		await InvokeAsync(StateHasChanged);
	}
}
