/*
 * Lets a signed-in author close their own account. On load it checks the sign-in state, finds the
 * author record for the current user and pre-fills the story choice from any pending deletion
 * request. On confirm it sends the author id and the chosen disposition to the API and switches to
 * a success view. BuildRenderTree picks one of four views from _authChecked, _isAllowed and
 * _succeeded, and hands the form and success views to RenderForm and RenderSuccess. A single
 * CancellationTokenSource serves both the load and the submit calls; it is created during
 * initialisation only for signed-in users and is cancelled on Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Author-facing "Close my account" page. The author chooses whether their
/// stories stay public or are unpublished and anonymised, then confirms.
///
/// Two states: edit-and-confirm, then success. No back-and-forth between them
/// after submission; success state can be dismissed by navigating back to the profile.
/// </summary>
[Route("/profile/close-account")]
public class CloseAccount : ComponentBase, IDisposable
{
	[Inject] private IStringLocalizer<ProfileResource> L { get; set; } = default!;
	[Inject] private ILogger<CloseAccount> Logger { get; set; } = default!;
	[Inject] private NavigationManager Navigation { get; set; } = default!;
	/// <summary>
	/// Read once in OnInitializedAsync, where CurrentUser.Sub is the key used to look up the author
	/// record.
	/// </summary>
	[Inject] private IAuthState AuthState { get; set; } = default!;
	[Inject] private IGarreLorApiClient Api { get; set; } = default!;

	/// <summary>
	/// Both false shows the loading text. Checked but not allowed shows the not-signed-in text.
	/// Only when checked and allowed does _succeeded choose between the form and the success view.
	/// </summary>
	private bool _authChecked;
	private bool _isAllowed;
	/// <summary>
	/// Set only once an author record is found; ConfirmAsync does nothing while it is null.
	/// </summary>
	private int? _authorId;

	/// <summary>
	/// Must be one of the two strings the radio buttons compare against, or neither radio renders
	/// as checked; initialisation copies a saved value in only if it matches one of them.
	/// </summary>
	private string _contentChoice = "KeepPublic"; // default = stories stay public
	private bool _acknowledged;
	/// <summary>
	/// Disables the confirm button while a request is running, so a second click cannot send a
	/// second close request.
	/// </summary>
	private bool _submitting;
	private bool _failed;
	private bool _succeeded;
	/// <summary>
	/// Cents amount returned by a successful close call; RenderSuccess shows it only when it is
	/// above zero.
	/// </summary>
	private long _absorbedCents;

	/// <summary>
	/// Stays null for signed-out users because it is created after that check; the null-conditional
	/// calls in Dispose allow for this.
	/// </summary>
	private CancellationTokenSource? _cts;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Sequence numbers are fixed per source position so the renderer can diff frames between
		// renders, so they must stay unique and unchanged within this method.
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
		{
			title.AddContent(2, L["CloseAccount_PageTitle"].Value);
			title.AddMarkupContent(3, " — GarreLor");
		}));
		builder.CloseComponent();

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "reconciliation-admin os-page");
		builder.AddAttribute(6, "data-testid", "profile-close-account-page");

		builder.OpenComponent<PageHero>(7);
		builder.AddComponentParameter(8, "Title", L["CloseAccount_PageTitle"].Value);
		builder.AddComponentParameter(9, "Description", L["CloseAccount_PageSubtitle"].Value);
		builder.AddComponentParameter(10, "Breadcrumb", (RenderFragment)(crumb =>
		{
			crumb.OpenElement(11, "a");
			crumb.AddAttribute(12, "class", "page-hero__back");
			crumb.AddAttribute(13, "href", "/profile");
			crumb.AddAttribute(14, "data-testid", "close-account-back");
			crumb.AddMarkupContent(15, "← ");
			crumb.AddContent(16, L["CloseAccount_BackToProfile"].Value);
			crumb.CloseElement();
		}));
		builder.CloseComponent();

		builder.OpenElement(17, "div");
		builder.AddAttribute(18, "class", "os-page__content");

		if (!_authChecked)
		{
			builder.OpenElement(19, "p");
			builder.AddAttribute(20, "class", "reconciliation-admin__loading");
			builder.AddContent(21, L["CloseAccount_Loading"].Value);
			builder.CloseElement();
		}
		else if (!_isAllowed)
		{
			builder.OpenElement(22, "p");
			builder.AddAttribute(23, "class", "reconciliation-admin__empty");
			builder.AddContent(24, L["CloseAccount_NotSignedIn"].Value);
			builder.CloseElement();
		}
		else if (_succeeded)
		{
			// The fragment renders as its own region, so RenderSuccess and RenderForm can restart
			// their sequence numbers at 0 without clashing with this method's numbers.
			builder.AddContent(25, (RenderFragment)RenderSuccess);
		}
		else
		{
			builder.AddContent(26, (RenderFragment)RenderForm);
		}

		builder.CloseElement();
		builder.CloseElement();
	}

	private void RenderSuccess(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "section");
		builder.AddAttribute(1, "class", "os-page__section");
		builder.AddAttribute(2, "aria-live", "polite");

		builder.OpenElement(3, "h2");
		builder.AddAttribute(4, "class", "os-page__section-heading");
		builder.AddContent(5, L["CloseAccount_Success_Title"].Value);
		builder.CloseElement();

		builder.OpenElement(6, "p");
		builder.AddAttribute(7, "class", "os-page__body-text");
		builder.AddContent(8, L["CloseAccount_Success_Body"].Value);
		builder.CloseElement();

		// Zero or a negative amount shows no forfeit line at all.
		if (_absorbedCents > 0)
		{
			builder.OpenElement(9, "p");
			builder.AddAttribute(10, "class", "os-page__body-text");
			// Cents become a decimal before formatting: 1250 cents gives 12.50m, written as 12.50
			// (or 12,50 under a comma-decimal culture), and that text fills the first placeholder
			// of the localized message.
			builder.AddContent(11, string.Format(L["CloseAccount_Success_Forfeited"].Value, (_absorbedCents / 100m).ToString("F2")));
			builder.CloseElement();
		}

		builder.OpenElement(12, "p");
		builder.AddAttribute(13, "class", "os-page__body-text");
		builder.AddContent(14, L["CloseAccount_Success_StoriesKept"].Value);
		builder.CloseElement();

		builder.OpenElement(15, "button");
		builder.AddAttribute(16, "class", "os-btn");
		builder.AddAttribute(17, "type", "button");
		builder.AddAttribute(18, "style", "margin-top: var(--os-space-md);");
		// Client-side navigation back to the profile that adds a history entry instead of
		// replacing this page.
		builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/profile", forceLoad: false, replace: false)));
		builder.AddContent(20, L["CloseAccount_Success_BackHome"].Value);
		builder.CloseElement();

		builder.CloseElement();
	}

	private void RenderForm(RenderTreeBuilder builder)
	{
		// Consequences
		builder.OpenElement(0, "section");
		builder.AddAttribute(1, "class", "os-page__section");
		builder.OpenElement(2, "h2");
		builder.AddAttribute(3, "class", "os-page__section-heading");
		builder.AddContent(4, L["CloseAccount_Consequences_Title"].Value);
		builder.CloseElement();
		builder.OpenElement(5, "ul");
		builder.AddAttribute(6, "class", "os-page__list");
		builder.OpenElement(7, "li");
		builder.AddContent(8, L["CloseAccount_Consequences_DeletionRequested"].Value);
		builder.CloseElement();
		builder.OpenElement(9, "li");
		builder.AddContent(10, L["CloseAccount_Consequences_Stories"].Value);
		builder.CloseElement();
		builder.OpenElement(11, "li");
		builder.AddContent(12, L["CloseAccount_Consequences_NegativeBalance"].Value);
		builder.CloseElement();
		builder.OpenElement(13, "li");
		builder.AddContent(14, L["CloseAccount_Consequences_PendingPayout"].Value);
		builder.CloseElement();
		builder.OpenElement(15, "li");
		builder.AddContent(16, L["CloseAccount_Consequences_Reversible"].Value);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		// Content choice
		builder.OpenElement(17, "section");
		builder.AddAttribute(18, "class", "os-page__section");
		builder.OpenElement(19, "h2");
		builder.AddAttribute(20, "class", "os-page__section-heading");
		builder.AddContent(21, L["CloseAccount_Content_Title"].Value);
		builder.CloseElement();
		builder.OpenElement(22, "p");
		builder.AddAttribute(23, "class", "os-page__body-text");
		builder.AddContent(24, L["CloseAccount_Content_Body"].Value);
		builder.CloseElement();

		builder.OpenElement(25, "label");
		builder.AddAttribute(26, "style", "display: block; margin: var(--os-space-sm) 0;");
		builder.OpenElement(27, "input");
		builder.AddAttribute(28, "type", "radio");
		builder.AddAttribute(29, "name", "content-choice");
		builder.AddAttribute(30, "value", "KeepPublic");
		// The checked state is recomputed from _contentChoice on every render; the change handler
		// ignores the event payload and stores the fixed value for this option.
		builder.AddAttribute(31, "checked", _contentChoice == "KeepPublic");
		builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _contentChoice = "KeepPublic"; }));
		builder.AddAttribute(33, "data-testid", "profile-close-account-content-keep");
		builder.CloseElement();
		builder.OpenElement(34, "strong");
		builder.AddContent(35, L["CloseAccount_Content_Keep_Label"].Value);
		builder.CloseElement();
		builder.OpenElement(36, "span");
		builder.AddAttribute(37, "class", "os-page__body-text");
		builder.AddMarkupContent(38, "— ");
		builder.AddContent(39, L["CloseAccount_Content_Keep_Desc"].Value);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(40, "label");
		builder.AddAttribute(41, "style", "display: block; margin: var(--os-space-sm) 0;");
		builder.OpenElement(42, "input");
		builder.AddAttribute(43, "type", "radio");
		builder.AddAttribute(44, "name", "content-choice");
		builder.AddAttribute(45, "value", "UnpublishAndAnonymise");
		builder.AddAttribute(46, "checked", _contentChoice == "UnpublishAndAnonymise");
		builder.AddAttribute(47, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _contentChoice = "UnpublishAndAnonymise"; }));
		builder.AddAttribute(48, "data-testid", "profile-close-account-content-unpublish");
		builder.CloseElement();
		builder.OpenElement(49, "strong");
		builder.AddContent(50, L["CloseAccount_Content_Unpublish_Label"].Value);
		builder.CloseElement();
		builder.OpenElement(51, "span");
		builder.AddAttribute(52, "class", "os-page__body-text");
		builder.AddMarkupContent(53, "— ");
		builder.AddContent(54, L["CloseAccount_Content_Unpublish_Desc"].Value);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		// Confirmation
		builder.OpenElement(55, "section");
		builder.AddAttribute(56, "class", "os-page__section");
		builder.OpenElement(57, "h2");
		builder.AddAttribute(58, "class", "os-page__section-heading");
		builder.AddContent(59, L["CloseAccount_Confirm_Title"].Value);
		builder.CloseElement();
		builder.OpenElement(60, "p");
		builder.AddAttribute(61, "class", "os-page__body-text");
		builder.AddContent(62, L["CloseAccount_Confirm_Body"].Value);
		builder.CloseElement();

		builder.OpenElement(63, "label");
		builder.AddAttribute(64, "style", "display: block; margin: var(--os-space-md) 0;");
		builder.OpenElement(65, "input");
		builder.AddAttribute(66, "type", "checkbox");
		builder.AddAttribute(67, "data-testid", "profile-close-account-acknowledge");
		// Hand-written two-way binding: CreateBinder converts the change value to bool and stores
		// it. SetUpdatesAttributeName tells the renderer that the browser has already updated
		// checked, which keeps the DOM and _acknowledged in step.
		builder.AddAttribute(68, "checked", BindConverter.FormatValue(_acknowledged));
		builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _acknowledged = value, _acknowledged));
		builder.SetUpdatesAttributeName("checked");
		builder.CloseElement();
		builder.AddContent(70, L["CloseAccount_Confirm_Checkbox"].Value);
		builder.CloseElement();

		builder.OpenElement(71, "button");
		builder.AddAttribute(72, "class", "os-btn os-btn-danger");
		builder.AddAttribute(73, "type", "button");
		// Enabled only after the box is ticked and while no submit is running; ConfirmAsync still
		// checks _acknowledged and _authorId itself.
		builder.AddAttribute(74, "disabled", !_acknowledged || _submitting);
		builder.AddAttribute(75, "data-testid", "profile-close-account-submit");
		builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
		builder.AddContent(77, L["CloseAccount_Confirm_Button"].Value);
		builder.CloseElement();

		// ConfirmAsync sets this on a null result or an exception and clears it at the start of
		// the next attempt.
		if (_failed)
		{
			builder.OpenElement(78, "p");
			builder.AddAttribute(79, "class", "reconciliation-admin__error-strip");
			builder.AddAttribute(80, "aria-live", "polite");
			builder.AddContent(81, L["CloseAccount_FailedToast"].Value);
			builder.CloseElement();
		}
		builder.CloseElement();

		// Alternative contact
		builder.OpenElement(82, "section");
		builder.AddAttribute(83, "class", "os-page__section");
		builder.OpenElement(84, "p");
		builder.AddAttribute(85, "class", "os-page__body-text");
		builder.AddAttribute(86, "style", "font-size: 0.875rem; color: var(--os-text-secondary);");
		builder.AddContent(87, L["CloseAccount_Alternative_Email"].Value);
		builder.AddMarkupContent(88, " <a href=\"mailto:support@talehub.example\">support@talehub.example</a>.");
		builder.CloseElement();
		builder.CloseElement();
	}

	protected override async Task OnInitializedAsync()
	{
		// Signed-out users get the not-signed-in view without any API call, and _cts is never
		// created.
		if (!AuthState.IsLoggedIn || AuthState.CurrentUser is null)
		{
			_authChecked = true;
			_isAllowed = false;
			return;
		}

		_cts = new CancellationTokenSource();
		var ct = _cts.Token;

		try
		{
			var author = await Api.GetAuthorByUserIdAsync(AuthState.CurrentUser.Sub, ct);
			if (author is null)
			{
				// Not an author — the page is not available.
				_authChecked = true;
				_isAllowed = false;
				return;
			}

			// The page becomes usable once the author is found; the deletion status below only
			// adjusts the default choice.
			_authorId = author.Id;
			_isAllowed = true;
			_authChecked = true;

			// Pre-fill the content choice from an existing deletion request.
			var status = await Api.GetDeletionStatusAsync(ct);
			// A null status, or one with no pending request, keeps the KeepPublic default.
			if (status is { IsDeletionRequested: true })
			{
				var dispo = status.CommentDisposition;
				if (!string.IsNullOrWhiteSpace(dispo) && (dispo == "KeepPublic" || dispo == "UnpublishAndAnonymise"))
					_contentChoice = dispo;
			}
		}
		catch (OperationCanceledException)
		{
			// page navigated away
		}
		catch (Exception ex)
		{
			// An exception from either call lands here, including one from the status lookup after
			// the author was found, and switches the page to the not-signed-in view.
			Logger.LogError(ex, "Close-account init failed.");
			_authChecked = true;
			_isAllowed = false;
		}
	}

	private async Task ConfirmAsync()
	{
		// A known author id also means _cts was created, which the null-forgiving use of _cts
		// below relies on.
		if (!_acknowledged || !_authorId.HasValue) return;

		_submitting = true;
		_failed = false;
		// Renders the disabled button and clears any earlier error before the request awaits.
		StateHasChanged();

		try
		{
			var absorbed = await Api.CloseAuthorAccountSelfAsync(_authorId.Value, _contentChoice, _cts!.Token);
			// A null result counts as a failed close, so the form stays up and shows the error
			// strip.
			if (absorbed is null)
			{
				_failed = true;
				return;
			}

			_succeeded = true;
			// Setting _succeeded swaps the form for the success view on the next render, with the
			// returned cents passed through _absorbedCents.
			_absorbedCents = absorbed.Value;
		}
		catch (OperationCanceledException)
		{
			// page navigated away
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Close-account submit failed for {AuthorId}.", _authorId);
			_failed = true;
		}
		finally
		{
			// Runs after success, failure and cancellation, re-enabling the button and rendering
			// the final state.
			_submitting = false;
			StateHasChanged();
		}
	}

	public void Dispose()
	{
		// Cancels any load or submit still waiting on the API before the source is released.
		_cts?.Cancel();
		_cts?.Dispose();
	}
}
