using System.Collections.Concurrent;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Auth0.OidcClient;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sentry;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.App.Shared.Auth;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Services;

public class MauiAuth0StateService : IAuthState
{
	private readonly Auth0Client _auth0Client;
	private readonly ILogger<MauiAuth0StateService> _logger;
	private readonly IServiceProvider _services;
	private readonly string _audience;
	private readonly string _domain;
	private readonly string _clientId;

	private UserProfileDto? _currentUser;
	private DateTime? _cachedTokenValidTo;
	private LoginFailureKind _lastLoginFailure;

	public bool IsLoggedIn => _currentUser != null;
	public UserProfileDto? CurrentUser => _currentUser;
	public LoginFailureKind LastLoginFailure => _lastLoginFailure;
	public event Action? OnAuthChanged;

	private readonly SemaphoreSlim _refreshLock = new(1, 1);

	public MauiAuth0StateService(
		Auth0Client auth0Client,
		IConfiguration config,
		ILogger<MauiAuth0StateService> logger,
		IServiceProvider services)
	{
		_auth0Client = auth0Client;
		_logger = logger;
		_services = services;
		_audience = config["Auth0:Audience"]!;
		_domain = config["Auth0:Domain"]!;
		_clientId = config["Auth0:ClientId"]!;
	}

	public Task LoginAsync(string? screenHint = null) =>
		LoginInternalAsync(connection: null, screenHint);

	public Task LoginWithConnectionAsync(string connection, string? screenHint = null) =>
		LoginInternalAsync(connection, screenHint);

	private static readonly TimeSpan LoginTimeout = TimeSpan.FromMinutes(5);

	private async Task LoginInternalAsync(string? connection, string? screenHint)
	{
		// Reset the failure kind so a retry after a timeout or error can never re-surface the
		// previous attempt's banner or email-field routing.
		_lastLoginFailure = LoginFailureKind.None;

		// The audience and connection are sent only when they are non-blank, and the screen hint
		// only when it is non-null. An empty audience would otherwise be forwarded as a literal
		// parameter.
		var extraParams = new Dictionary<string, string>();
		if (!string.IsNullOrWhiteSpace(_audience))
			extraParams["audience"] = _audience;
		if (screenHint is not null)
			extraParams["screen_hint"] = screenHint;
		if (!string.IsNullOrWhiteSpace(connection))
			extraParams["connection"] = connection;

		// Forward the member's chosen app language to Auth0 so the hosted login form renders in
		// their language instead of the IdP's English default.
		extraParams["ui_locales"] = Auth0UiLocale.FromCulture(System.Globalization.CultureInfo.CurrentUICulture);

		SentrySdk.AddBreadcrumb(
			$"MauiAuth0StateService.LoginInternalAsync: entry connection={connection ?? "(none)"} screenHint={screenHint ?? "(none)"} hasAudience={!string.IsNullOrWhiteSpace(_audience)}",
			category: "auth.login",
			level: BreadcrumbLevel.Info);

		// Diagnostic guard: without this, an Aspire-launched MAUI app silently fails on sign-in
		// because Auth0Client tries to GET 'https://-/.well-known/openid-configuration' and
		// fails with EAI_NODATA (Android) / 'Could not connect to remote server'
		// (Windows host). Catch it here so the user sees a sane error path and we
		// know the cause is config-injection, not Auth0 server side.
		if (MauiProgram.IsMissingOrAspireSentinel(_domain))
		{
			SentrySdk.CaptureMessage(
				"MauiAuth0StateService.LoginInternalAsync: aborting before Auth0Client.LoginAsync because Auth0:Domain is missing or the Aspire '-' sentinel (got '" + (_domain ?? "(null)") + "'). The discovery hop would resolve to https://-/.well-known/openid-configuration and fail with EAI_NODATA. Same root cause as the boot-time CaptureMessage in MauiProgram.cs — fix by re-running tools/auth0-keys/Set-Auth0Keys.ps1.",
				scope =>
				{
					scope.Level = SentryLevel.Error;
					scope.SetTag("auth.connection", connection ?? "(none)");
					scope.SetTag("auth.screen_hint", screenHint ?? "(none)");
					scope.SetTag("auth.stage", "preflight.domain.invalid");
				});
			_logger.LogError(
				"MauiAuth0StateService: aborting LoginInternalAsync — Auth0:Domain is '{Domain}'. App is misconfigured; sign-in cannot proceed.",
				_domain ?? "(null)");
			return;
		}

		// The login attempt spans the whole interactive round-trip — the provider hop, IdP
		// form/consent, and the native return channel. The member can abandon it without the login
		// task ever completing (e.g. the system browser dismissed), so the wait is bounded by
		// LoginTimeout, which comfortably exceeds a real Auth0 round-trip. See AuthCallbackSignal.
		var callbackTransport = CurrentCallbackTransport();
		// The attempt begins before the login is started. A callback that arrives during the hop
		// can then be matched to this attempt.
		var attempt = AuthCallbackSignal.Begin(callbackTransport);

		var loginTask = _auth0Client.LoginAsync(extraParams);
		var timeoutTask = Task.Delay(LoginTimeout);

		// Wait for either the login to finish OR the timeout. On timeout the attempt is ended and
		// logged, so any return that arrives later is recognised as orphaned instead of live.
		// IMPORTANT: the outer try/catch must NOT wrap this `await` — otherwise the timeout triggers
		// a catch that re-throws, the caller's `finally` never sees the Task as completed, and the
		// button stays disabled forever. We log the timeout explicitly via _logger.LogError so it
		// still shows up in the local log file + Sentry.
		var completed = await Task.WhenAny(loginTask, timeoutTask);
		// When the timeout wins, loginTask is left running and unobserved. The method returns
		// normally, so the caller sees completion and the UI can re-enable.
		if (completed != loginTask)
		{
			var diagnosis = AuthTimeoutDiagnosis.Describe(
				attempt,
				LoginTimeout,
				connection,
				screenHint,
				MauiAppForegroundState.IsForeground,
				AuthCallbackSignal.OrphanedCallbackCount);

			// End the attempt now so any late callback is attributed to this timeout.
			AuthCallbackSignal.End(attempt);

			SentrySdk.CaptureMessage(
				diagnosis.Message,
				scope =>
				{
					scope.Level = SentryLevel.Error;
					foreach (var tag in diagnosis.Tags)
						scope.SetTag(tag.Key, tag.Value);
					foreach (var extra in diagnosis.Extras)
						scope.SetExtra(extra.Key, extra.Value);
				});

			_logger.LogError(
				"MauiAuth0StateService: Auth0Client.LoginAsync hung past {Timeout} — abandoning, button will be re-enabled. Callback verdict: {Verdict}. {Summary}",
				LoginTimeout,
				diagnosis.Verdict,
				diagnosis.Summary);
			return;
		}

		// The try begins only after WhenAny, so only a finished login task's result or exception
		// is handled here. The timeout path above never reaches these catches.
		try
		{
			var result = await loginTask;

			SentrySdk.AddBreadcrumb(
				$"MauiAuth0StateService.LoginInternalAsync: Auth0Client.LoginAsync returned IsError={result.IsError} hasAccessToken={!string.IsNullOrEmpty(result.AccessToken)} hasIdToken={!string.IsNullOrEmpty(result.IdentityToken)} hasRefreshToken={!string.IsNullOrEmpty(result.RefreshToken)}",
				category: "auth.login",
				level: BreadcrumbLevel.Info);

			if (result.IsError)
			{
				_logger.LogWarning(
					"MauiAuth0StateService: Auth0Client.LoginAsync returned IsError=true. Error={Error} ErrorDescription={Description} — caller stays signed-out, no tokens persisted.",
					result.Error,
					result.ErrorDescription);
				// Map the hosted-login result to a user-facing recovery that the sign-in UI reads
				// through LastLoginFailure.
				_lastLoginFailure = LoginErrorReporting.ClassifyError(result.Error, result.ErrorDescription);
				// Only errors classified as reportable are sent to Sentry; a cancelled login is
				// user-initiated and is never reported.
				if (LoginErrorReporting.ShouldReportToSentry(result.Error, result.ErrorDescription))
				{
					SentrySdk.CaptureMessage(
						$"Auth0Client.LoginAsync IsError=true error={result.Error} description={result.ErrorDescription} connection={connection ?? "(none)"}",
						SentryLevel.Warning);
				}
				return;
			}

			if (string.IsNullOrEmpty(result.AccessToken))
			{
				_logger.LogError(
					"MauiAuth0StateService: Auth0Client.LoginAsync returned IsError=false but AccessToken is empty. Likely cause: Auth0:Audience missing/misconfigured in bundled appsettings.json. IdToken received={HasIdToken} RefreshToken received={HasRefreshToken}. App will stay signed-out rather than enter a tokenless 'logged in' state where every API call would 401.",
					!string.IsNullOrEmpty(result.IdentityToken),
					!string.IsNullOrEmpty(result.RefreshToken));
				SentrySdk.CaptureMessage(
					$"Auth0Client.LoginAsync returned empty AccessToken (IsError=false). hasIdToken={!string.IsNullOrEmpty(result.IdentityToken)} hasRefreshToken={!string.IsNullOrEmpty(result.RefreshToken)} connection={connection ?? "(none)"}. Most likely Auth0:Audience missing from bundled appsettings.json.",
					SentryLevel.Error);
				return;
			}

			// Token endpoint returning IsError=false with an AccessToken proves Auth0's callback
			// completed end-to-end.
			await PersistAndActivateSessionAsync(result.AccessToken, result.IdentityToken, result.RefreshToken, result.User).ConfigureAwait(false);

			SentrySdk.AddBreadcrumb(
				"MauiAuth0StateService.LoginInternalAsync: success sub=" + _currentUser?.Sub + " roles=" + string.Join(",", _currentUser?.Roles ?? []),
				category: "auth.login",
				level: BreadcrumbLevel.Info);
		}
		catch (Exception ex) when (TransientNetworkFailure.IsTransientIncludingInner(ex))
		{
			// The token endpoint is unreachable (a transient network fault or no connectivity).
			// Surface a retryable failure kind so the sign-in UI shows its unreachable recovery
			// rather than a generic dead end.
			_lastLoginFailure = LoginFailureKind.Unreachable;
			var chain = TransientNetworkFailure.DescribeChain(ex);
			var platformName = CurrentPlatformName();
			var deviceNetwork = LoginUnreachableReporting.ReadDeviceHasNetwork(
				_services.GetService<IPlatformNetworkSignal>());
			var unreachableKind = LoginUnreachableReporting.Classify(ex, deviceNetwork);
			// deviceNetwork is a nullable bool. Null means the signal service was absent or gave
			// no reading, and it is reported as "unknown" rather than offline.
			var networkState = deviceNetwork is null ? "unknown" : deviceNetwork == true ? "online" : "offline";

			SentrySdk.AddBreadcrumb(
				$"MauiAuth0StateService.LoginInternalAsync: sign-in service unreachable device={networkState} chain={chain}",
				category: "auth.login",
				data: new Dictionary<string, string>
				{
					["auth.stage"] = "auth0client.loginasync.unreachable",
					["auth.connection"] = connection ?? "(none)",
					["auth.screen_hint"] = screenHint ?? "(none)",
					["platform"] = platformName,
					["device.network"] = networkState
				},
				level: BreadcrumbLevel.Warning);

			_logger.LogWarning(
				"MauiAuth0StateService: sign-in service unreachable during {Operation} on {Platform} (connection={Connection}, screenHint={ScreenHint}, deviceNetwork={DeviceNetwork}, classification={Classification}). Exception chain: {ExceptionChain}. Caller stays signed-out; UI shows the unreachable banner.",
				"Auth0Client.LoginAsync",
				platformName,
				connection ?? "(none)",
				screenHint ?? "(none)",
				networkState,
				unreachableKind,
				chain);

			// Report only the actionable class. A "device offline" fault is the member's own network,
			// not a platform outage, so it stays a breadcrumb for correlation instead.
			if (LoginUnreachableReporting.ShouldReportToSentry(unreachableKind))
			{
				// The fingerprint collapses repeats into one issue rather than a notification storm.
				SentrySdk.CaptureException(ex, scope =>
				{
					scope.Level = SentryLevel.Warning;
					scope.SetFingerprint(new[] { "auth0-unreachable-while-online" });
					scope.SetTag("auth.stage", "auth0client.loginasync.unreachable");
					scope.SetTag("auth.connection", connection ?? "(none)");
					scope.SetTag("auth.screen_hint", screenHint ?? "(none)");
					scope.SetTag("device.network", networkState);
					scope.SetExtra("exception_chain", chain);
				});
			}
		}
		catch (Exception ex)
		{
			SentrySdk.CaptureException(ex, scope =>
			{
				scope.SetTag("auth.connection", connection ?? "(none)");
				scope.SetTag("auth.screen_hint", screenHint ?? "(none)");
				scope.SetTag("auth.has_audience", (!string.IsNullOrWhiteSpace(_audience)).ToString());
				scope.SetTag("auth.stage", "auth0client.loginasync.or.persist");
			});
			_logger.LogError(ex,
				"MauiAuth0StateService: LoginInternalAsync threw past Auth0Client.LoginAsync — caller stays signed-out, no tokens persisted.");
		}
		finally
		{
			// End runs on every path past the timeout check: success, error result, and
			// exceptions. On the timeout path End is called before returning, because that path
			// never enters this try.
			AuthCallbackSignal.End(attempt);
		}
	}

	/// <summary>
	/// Resolves the sign-in callback transport for the current platform so the timeout
	/// diagnosis can match the callback it expects.
	/// </summary>
	private static AuthCallbackTransport CurrentCallbackTransport()
	{
		try
		{
			// Microsoft.Maui.Devices.DeviceInfo exposes the platform; the static
			// Microsoft.Maui.Graphics.Platform is a different type and must not be used here.
			var platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform;
			return AuthCallbackTransports.ForPlatform(platform.ToString());
		}
		catch (Exception ex)
		{
			// Report Unknown rather than guessing a transport and producing a misleading diagnosis.
			SentrySdk.AddBreadcrumb(
				$"MauiAuth0StateService: DeviceInfo.Platform probe threw ({ex.GetType().Name}); callback transport reported as unknown.",
				category: "auth.callback",
				level: BreadcrumbLevel.Warning);
			return AuthCallbackTransport.Unknown;
		}
	}

	/// <summary>
	/// Best-effort platform name for breadcrumbs/Sentry. TransientNetworkFailure is platform-agnostic by
	/// design (typed-exception only), so we have to pull the platform separately to make the log useful
	/// for triage.
	/// </summary>
	private static string CurrentPlatformName()
	{
		try
		{
			// Microsoft.Maui.Devices.DeviceInfo exposes the platform; the static
			// Microsoft.Maui.Graphics.Platform type is a different API surface and must not be used here.
			var platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform;
			return platform.ToString();
		}
		catch (Exception)
		{
			// DeviceInfo can throw if accessed before MAUI host init completes. Safe to fall back to
			// "unknown" since the breadcrumb is purely diagnostic.
			return "unknown";
		}
	}

	/// <summary>
	/// Shared tail of every session-establishing path: writes the SecureStorage values
	/// the API client reads on every request, populates the in-memory profile the UI
	/// binds to, and fires the components-side auth-changed event.
	///
	/// Sequence on success:
	///   1. SecureStorage write access/id/refresh tokens.
	///   2. TryCacheTokenValidTo so the next EnsureFreshTokensAsync caller skips the
	///      refresh until the token is actually near expiry.
	///   3. _currentUser = MapUserProfile(...). The UI binds IsLoggedIn / CurrentUser here.
	///   4. OnAuthChanged fires the components-side re-render hook.
	///   5. The offline entitlement ledger is updated and the identity sync work is started.
	/// </summary>
	private async Task PersistAndActivateSessionAsync(
		string accessToken,
		string? idToken,
		string? refreshToken,
		ClaimsPrincipal userPrincipal)
	{
		// The access token is always written, but id and refresh tokens are written only when
		// present. An absent token therefore leaves any earlier stored value in place rather than
		// erasing it.
		await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("access_token", accessToken);
		if (!string.IsNullOrEmpty(idToken))
			await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("id_token", idToken);
		if (!string.IsNullOrEmpty(refreshToken))
			await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("refresh_token", refreshToken);

		// With no id_token the cache is nulled, so EnsureFreshTokensAsync takes the slow path.
		// That path reads the id_token stored in SecureStorage.
		TryCacheTokenValidTo(idToken);

		// The profile is set before OnAuthChanged fires, so handlers see IsLoggedIn true and the
		// mapped roles.
		_currentUser = MapUserProfile(userPrincipal, accessToken);
		OnAuthChanged?.Invoke();

		// Seed the offline entitlement ledger from the roles the identity provider just
		// confirmed so a later no-network cold start still knows the Premium state.
		// A ledger write failure must never break the sign-in flow.
		await RecordEntitlementSafeAsync(_currentUser);

		// Fire-and-forget identity-scoped sync work; failures are contained inside it.
		SafeRunSyncAsync();
	}

	/// <summary>
	/// Exchanges a native Sign in with Apple authorization code for Auth0 tokens at the
	/// token endpoint and activates the session.
	/// </summary>
	public async Task<bool> LoginWithAppleNativeAsync(string? authorizationCode, string? fullName, string? email, CancellationToken ct = default)
	{
		SentrySdk.AddBreadcrumb(
			$"MauiAuth0StateService.LoginWithAppleNativeAsync: entry hasFullName={!string.IsNullOrEmpty(fullName)} hasEmail={!string.IsNullOrEmpty(email)}",
			category: "auth.login",
			level: BreadcrumbLevel.Info);

		if (MauiProgram.IsMissingOrAspireSentinel(_domain) || MauiProgram.IsMissingOrAspireSentinel(_clientId))
		{
			SentrySdk.CaptureMessage(
				$"MauiAuth0StateService.LoginWithAppleNativeAsync: aborting — Auth0:Domain ('{_domain ?? "(null)"}') or Auth0:ClientId ('{_clientId ?? "(null)"}') is missing or the Aspire '-' sentinel. Same root cause as the boot-time CaptureMessage in MauiProgram.cs — fix by re-running tools/auth0-keys/Set-Auth0Keys.ps1.",
				scope =>
				{
					scope.Level = SentryLevel.Error;
					scope.SetTag("auth.stage", "apple.native.preflight.config.invalid");
				});
			_logger.LogError("MauiAuth0StateService.LoginWithAppleNativeAsync: aborting — Auth0:Domain/ClientId missing or the Aspire '-' sentinel.");
			return false;
		}

		try
		{
			var requestJson = AppleNativeTokenExchange.BuildRequestJson(
				authorizationCode,
				_clientId,
				string.IsNullOrWhiteSpace(_audience) ? "https://api.garrelor.com" : _audience,
				"openid profile email offline_access",
				fullName,
				email);

			// POST the JSON grant body directly to Auth0's token URL. Auth0Client.LoginAsync
			// is the wrong shape for this exchange (it expects browser flows).
			using var request = new HttpRequestMessage(HttpMethod.Post, $"https://{_domain}/oauth/token")
			{
				Content = new StringContent(requestJson, Encoding.UTF8, "application/json")
			};

			using var response = await s_tokenExchangeHttpClient.SendAsync(request, ct).ConfigureAwait(false);
			var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

			if (!response.IsSuccessStatusCode)
			{
				_logger.LogWarning(
					"MauiAuth0StateService.LoginWithAppleNativeAsync: Auth0 token exchange returned {StatusCode}.",
					response.StatusCode);
				SentrySdk.CaptureMessage(
					$"Apple native token exchange failed: {(int)response.StatusCode} {response.StatusCode}. Body(truncated)={Truncate(body, 500)}",
					SentryLevel.Warning);
				return false;
			}

			var parsed = AppleNativeTokenExchange.TryParseTokenResponse(body);
			if (parsed == null || string.IsNullOrEmpty(parsed.AccessToken))
			{
				_logger.LogError(
					"MauiAuth0StateService.LoginWithAppleNativeAsync: token exchange returned {StatusCode} but no access_token could be parsed from the body.",
					response.StatusCode);
				SentrySdk.CaptureMessage(
					"Apple native token exchange: success status but access_token missing/unparsable.",
					SentryLevel.Error);
				return false;
			}

			var jwtHandler = new JwtSecurityTokenHandler();
			ClaimsPrincipal claimsPrincipal;
			try
			{
				// Claims come from the id_token when present, otherwise from the access token.
				// ReadJwtToken only decodes the token; it does not validate the signature.
				var token = jwtHandler.ReadJwtToken(parsed.IdToken ?? parsed.AccessToken);
				var claimsIdentity = new ClaimsIdentity(token.Claims, "jwt");
				claimsPrincipal = new ClaimsPrincipal(claimsIdentity);
			}
			catch (Exception parseEx)
			{
				_logger.LogError(parseEx,
					"MauiAuth0StateService.LoginWithAppleNativeAsync: failed to parse id_token claims — caller stays signed-out, no tokens persisted.");
				SentrySdk.CaptureException(parseEx, scope =>
				{
					scope.SetTag("auth.stage", "apple.native.idtoken.parse");
				});
				return false;
			}

			await PersistAndActivateSessionAsync(parsed.AccessToken, parsed.IdToken, parsed.RefreshToken, claimsPrincipal).ConfigureAwait(false);

			SentrySdk.AddBreadcrumb(
				$"MauiAuth0StateService.LoginWithAppleNativeAsync: success sub={_currentUser?.Sub}",
				category: "auth.login",
				level: BreadcrumbLevel.Info);
			return true;
		}
		catch (Exception ex)
		{
			SentrySdk.CaptureException(ex, scope =>
			{
				scope.SetTag("auth.stage", "apple.native.tokenexchange");
			});
			_logger.LogError(ex,
				"MauiAuth0StateService.LoginWithAppleNativeAsync threw — caller stays signed-out, no tokens persisted.");
			return false;
		}
	}

	/// <summary>Truncate helper for logging response bodies that may be large or echo IdPs responses.</summary>
	private static string Truncate(string value, int maxLength = 500)
		=> value.Length <= maxLength ? value : value[..maxLength] + "…";

	/// <summary>
	/// Fire-and-forget wrappers around the identity-sync services run after a session is
	/// established. Each runs in its own try/catch so a failure in one sync (e.g. a transient
	/// network blip) doesn't take down the others or unwind the session activation that
	/// already completed.
	/// </summary>
	private async Task SafeRunSyncAsync()
	{
		try
		{
			var themeSync = _services.GetRequiredService<ThemeSyncService>();
			await themeSync.SyncOnSignInAsync();
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex,
				"MauiAuth0StateService: theme sign-in sync threw — local theme kept.");
		}

		try
		{
			var aiFilterSync = _services.GetRequiredService<AiContentFilterSyncService>();
			await aiFilterSync.SyncOnSignInAsync();
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex,
				"MauiAuth0StateService: AI-filter sign-in sync threw — local preference kept.");
		}

		// Subscription entitlement: reconciles the token-snapshot IsPremium with billing so
		// CurrentUser.IsPremium reflects a store subscription even when the 'Premium Member'
		// role is missing.
		try
		{
			var subscriptionEntitlementSync = _services.GetRequiredService<SubscriptionEntitlementSyncService>();
			var entitled = await subscriptionEntitlementSync.SyncOnSignInAsync();
			// Entitlement only ever upgrades IsPremium from false to true. A false result from
			// billing never removes Premium that came from the role claim.
			if (entitled && _currentUser is { IsPremium: false })
			{
				_currentUser = _currentUser with { IsPremium = true };
				OnAuthChanged?.Invoke();
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex,
				"MauiAuth0StateService: subscription entitlement sign-in sync threw — role-only Premium kept.");
		}

		// Re-record against the live (possibly just entitlement-upgraded) profile so the ledger
		// reflects the sync's result.
		await RecordEntitlementSafeAsync(_currentUser);
	}

	/// <summary>
	/// Writes the confirmed Premium gate state to the offline ledger without letting a ledger
	/// failure escape into the caller (sign-in, init, or sync). Offline Premium
	/// continuity is best-effort; the online gate still governs a connected session.
	/// </summary>
	private async Task RecordEntitlementSafeAsync(UserProfileDto? user)
	{
		// A signed-out state records nothing, so the ledger is never written with an empty
		// subject.
		if (user is null) return;
		try
		{
			var ledger = _services.GetRequiredService<IOfflineEntitlementStore>();
			await ledger.RecordConfirmedAsync(user.Sub, user.IsPremium);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex,
				"Failed to record offline entitlement for {Sub}.", user.Sub);
		}
	}

	public async Task LogoutAsync()
	{
		// Provider logout comes first. If it throws, the local cleanup and token clear below do
		// not run, and the session stays signed in locally.
		await _auth0Client.LogoutAsync();
		// Run the sign-out cleanup BEFORE clearing tokens so the next login on this device
		// never sees the previous user's local data as its own.
		await _services.GetRequiredService<GarreLor.App.Shared.Auth.SignOutCoordinator>().RunAsync();
		ClearStoredTokens();
		_currentUser = null;
		_cachedTokenValidTo = null;
		OnAuthChanged?.Invoke();
	}

	public async Task InitializeAsync()
	{
		string? accessToken;
		string? idToken;

		try
		{
			accessToken = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("access_token");
			idToken = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("id_token");
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex,
				"MauiAuth0StateService: SecureStorage read failed on startup — session restore skipped, user will re-authenticate.");
			return;
		}

		// A missing id_token means no session is restored. Any access or refresh token still in
		// storage is left untouched.
		if (string.IsNullOrEmpty(idToken))
			return;

		// Drop a stored access token that is not JWT-shaped (e.g. an opaque token written by a
		// pre-audience build); it would otherwise 401 every API call while `IsLoggedIn` stayed true.
		if (!JwtShape.IsLikelyJwt(accessToken))
		{
			_logger.LogWarning(
				"MauiAuth0StateService: stored access_token is not in JWT shape (likely an opaque token written by a pre-audience refresh). Clearing the token bundle so the next login mints a properly-scoped JWT for our API.");
			ClearStoredTokens();
			return;
		}

		try
		{
			var handler = new JwtSecurityTokenHandler();
			var token = handler.ReadJwtToken(idToken);

			// Expired or about to expire? Exchange the stored refresh token for fresh tokens via
			// Auth0Client.RefreshTokenAsync.
			if (token.ValidTo < DateTime.UtcNow.AddSeconds(30))
			{
				var storedRefreshToken = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("refresh_token");
				if (string.IsNullOrEmpty(storedRefreshToken))
				{
					ClearStoredTokens();
					return;
				}

				var refreshAdditionalParameters = new Dictionary<string, string>();
				if (!string.IsNullOrWhiteSpace(_audience))
					refreshAdditionalParameters["audience"] = _audience;

				var refreshResult = await _auth0Client.RefreshTokenAsync(storedRefreshToken, additionalParameters: refreshAdditionalParameters);
				if (refreshResult.IsError)
				{
					_logger.LogWarning(
						"MauiAuth0StateService: refresh token rejected — clearing tokens and requiring re-login. Error={Error}",
						refreshResult.Error);
					ClearStoredTokens();
					return;
				}

				if (string.IsNullOrEmpty(refreshResult.AccessToken))
				{
					_logger.LogError(
						"MauiAuth0StateService: refresh returned IsError=false but AccessToken is empty — clearing tokens and falling back to anonymous. Likely Auth0:Audience drift in bundled appsettings.json.");
					ClearStoredTokens();
					return;
				}

				await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("access_token", refreshResult.AccessToken);
				if (!string.IsNullOrEmpty(refreshResult.IdentityToken))
					await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("id_token", refreshResult.IdentityToken);
				if (!string.IsNullOrEmpty(refreshResult.RefreshToken))
					await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("refresh_token", refreshResult.RefreshToken);

				accessToken = refreshResult.AccessToken;
				// If the refresh returned no id_token, idToken becomes null and ReadJwtToken
				// throws. The outer catch then clears all tokens, even though a new access token
				// was just stored.
				idToken = refreshResult.IdentityToken;
				token = handler.ReadJwtToken(idToken);
			}

			var principal = new ClaimsPrincipal(new ClaimsIdentity(token.Claims, "jwt"));
			// accessToken is non-null here because JwtShape.IsLikelyJwt passed above, or it was
			// replaced by the refresh's non-empty token.
			_currentUser = MapUserProfile(principal, accessToken!);
			_cachedTokenValidTo = token.ValidTo;
			OnAuthChanged?.Invoke();

			// Cache-warm the offline ledger from the previous online session so a future
			// cold start with no network still knows whether this user is Premium.
			await RecordEntitlementSafeAsync(_currentUser);

			// Cold-start path: a signed-in member is rehydrated here (no fresh login), so their
			// theme / AI-filter / subscription state is pulled now. Fire-and-forget — sync failure
			// must not unwind a working session.
			SafeRunSyncAsync();
		}
		catch (Exception ex) when (TransientNetworkFailure.IsTransientIncludingInner(ex))
		{
			_logger.LogWarning(ex,
				"MauiAuth0StateService: session restore could not reach the sign-in service — stored tokens kept for a later refresh.");
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex,
				"MauiAuth0StateService: session restore failed — clearing tokens and falling back to anonymous.");
			ClearStoredTokens();
		}
	}

	public Task EnsureFreshTokensAsync(CancellationToken ct = default)
	{
		if (_currentUser is null) return Task.CompletedTask;

		// The fast path trusts the in-memory expiry with a 60-second margin. For example, an
		// expiry 90 seconds away skips the lock entirely, but one 45 seconds away goes on to
		// RefreshCoreAsync.
		if (_cachedTokenValidTo is { } cachedExpiry &&
			cachedExpiry > DateTime.UtcNow.AddSeconds(60))
			return Task.CompletedTask;

		return RefreshCoreAsync(force: false, ct);
	}

	public Task<bool> ForceRefreshTokensAsync(CancellationToken ct = default)
		=> RefreshCoreAsync(force: true, ct);

	private async Task<bool> RefreshCoreAsync(bool force, CancellationToken ct)
	{
		// Only one refresh runs at a time. Two concurrent refreshes would both present the same
		// stored refresh_token, and the second would race the rotation the first one triggered.
		await _refreshLock.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			// This repeats the expiry check inside the lock. A caller that waited behind a refresh
			// that just finished then sees the new expiry and returns without spending the refresh
			// token a second time.
			if (!force && _cachedTokenValidTo is { } cachedExpiry &&
				cachedExpiry > DateTime.UtcNow.AddSeconds(60))
				return false;

			string? currentIdToken;
			string? currentRefreshToken;

			try
			{
				currentIdToken = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("id_token");
				currentRefreshToken = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("refresh_token");
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex,
					"MauiAuth0StateService.RefreshCoreAsync: SecureStorage read failed — skipping refresh, request will go out with whatever access_token (if any) the bearer handler can read.");
				return false;
			}

			// Read id_token expiry off the stored JWT — gives us a fresh signal even if our
			// in-memory cache is empty (process restart between sign-in and refresh).
			// Skipping this check in forced mode is intentional: the API just rejected our token,
			// so we trust that signal over our local clock. Auth0's refresh call is the source of truth.
			if (!force)
			{
				if (string.IsNullOrEmpty(currentIdToken))
					return false; // No session — caller will go anonymous, which is the right outcome from here.

				DateTime idValidTo;
				try
				{
					idValidTo = new JwtSecurityTokenHandler().ReadJwtToken(currentIdToken).ValidTo;
				}
				catch (Exception ex)
				{
					_logger.LogWarning(ex,
						"MauiAuth0StateService.RefreshCoreAsync: id_token failed to parse — clearing tokens, next request goes out anonymous.");
					ClearStoredTokens();
					_currentUser = null;
					_cachedTokenValidTo = null;
					OnAuthChanged?.Invoke();
					return false;
				}

				// A stored id_token more than 60 seconds from expiry means no refresh is needed.
				// This branch also reseeds the cache after a process restart left it empty.
				if (idValidTo > DateTime.UtcNow.AddSeconds(60))
				{
					_cachedTokenValidTo = idValidTo; // refresh the in-memory cache from the source of truth
					return false;
				}
			}

			if (string.IsNullOrEmpty(currentRefreshToken))
			{
				_logger.LogInformation(
					"MauiAuth0StateService.RefreshCoreAsync: a refresh is needed but no refresh_token is stored — clearing session, user will re-login.");
				ClearStoredTokens();
				_currentUser = null;
				_cachedTokenValidTo = null;
				OnAuthChanged?.Invoke();
				return false;
			}

			var refreshAdditionalParameters = new Dictionary<string, string>();
			if (!string.IsNullOrWhiteSpace(_audience))
				refreshAdditionalParameters["audience"] = _audience;

			try
			{
				var result = await _auth0Client.RefreshTokenAsync(currentRefreshToken, additionalParameters: refreshAdditionalParameters);

				// An error result and a success without an access token are both handled as a
				// rejection. Keeping a session with an empty bearer token would 401 on every call.
				if (result.IsError || string.IsNullOrEmpty(result.AccessToken))
				{
					// Auth0 rejected the refresh — typically reuse-detection (token family already burnt) or expiry.
					// Clear and require re-login; the next request will go out anonymous and the API's
					// own anonymous-allowed branch will handle free endpoints correctly.
					_logger.LogWarning(
						"MauiAuth0StateService.RefreshCoreAsync: refresh rejected — Error={Error} HasAccessToken={HasAccessToken}. Clearing tokens so the next user interaction goes through login.",
						result.Error,
						!string.IsNullOrEmpty(result.AccessToken));

					ClearStoredTokens();
					_currentUser = null;
					_cachedTokenValidTo = null;
					OnAuthChanged?.Invoke();
					return false;
				}

				// Write access_token first: if a later write fails we still hold a fresh access
				// token, and the next EnsureFreshTokensAsync call will rotate the rest.
				try
				{
					await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("access_token", result.AccessToken);
					if (!string.IsNullOrEmpty(result.IdentityToken))
						await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("id_token", result.IdentityToken);
					if (!string.IsNullOrEmpty(result.RefreshToken))
						await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("refresh_token", result.RefreshToken);
				}
				catch (Exception storageEx)
				{
					// Refresh SUCCEEDED upstream — Auth0 has the new refresh_token registered —
					// but we lost it before persisting. A later refresh with the stale local
					// refresh_token may be reuse-detected; this log lets that logout be
					// correlated with the storage failure.
					_logger.LogError(storageEx,
						"MauiAuth0StateService.RefreshCoreAsync: SecureStorage write failed AFTER a successful refresh. The just-issued refresh_token is now the only valid one Auth0 will accept; failing to write it means the next refresh will be reuse-detected. Clearing the in-memory expiry so the next caller retries the write.");
					// Intentionally do NOT clear SecureStorage here.
					_cachedTokenValidTo = null;
					return false;
				}

				// If the refresh returned no id_token, the cache becomes null. The next
				// EnsureFreshTokensAsync then re-reads the stored id_token instead of trusting a
				// stale expiry.
				TryCacheTokenValidTo(result.IdentityToken);

				_logger.LogInformation(
					"MauiAuth0StateService.RefreshCoreAsync: silently refreshed access_token (forced={Forced}), new expiry={Expiry}.",
					force,
					_cachedTokenValidTo);
				return true;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex,
					"MauiAuth0StateService.RefreshCoreAsync: RefreshTokenAsync threw — request will go out with the stale token, API will 401, user will re-login on the next anonymous bounce.");
				return false;
			}
		}
		finally
		{
			_refreshLock.Release();
		}
	}

	private void ClearStoredTokens()
	{
		try
		{
			Microsoft.Maui.Storage.SecureStorage.Default.Remove("access_token");
			Microsoft.Maui.Storage.SecureStorage.Default.Remove("id_token");
			Microsoft.Maui.Storage.SecureStorage.Default.Remove("refresh_token");
		}
		catch (Exception ex)
		{
			_logger.LogDebug(ex, "MauiAuth0StateService: token clear failed (non-fatal).");
		}
		// The cached expiry is cleared even if the SecureStorage removal threw.
		_cachedTokenValidTo = null;
	}

	private void TryCacheTokenValidTo(string? idToken)
	{
		if (string.IsNullOrEmpty(idToken))
		{
			_cachedTokenValidTo = null;
			return;
		}
		try
		{
			var handler = new JwtSecurityTokenHandler();
			var token = handler.ReadJwtToken(idToken);
			_cachedTokenValidTo = token.ValidTo;
		}
		catch (Exception ex)
		{
			_logger.LogDebug(ex, "MauiAuth0StateService: failed to read expiry off id_token — next EnsureFreshTokensAsync call will fall back to the slow path.");
			_cachedTokenValidTo = null;
		}
	}

	private static UserProfileDto MapUserProfile(ClaimsPrincipal user, string accessToken)
	{
		// Roles arrive either as the dedicated namespaced role claim or as the standard
		// `http://schemas.microsoft.com/ws/2008/06/identity/claims/role` claim. The Premium
		// flag is read off the same role set (`Premium Member`).
		//
		// ClaimsIdentity's `jwt` constructor leaves the role-type as the WS-Federation default,
		// so we read BOTH namespaces explicitly rather than relying on User.IsInRole
		// (which would only see the WS-Fed shape).
		var roleClaims = ReadRoleClaims(user);
		// The Premium role match is exact and case-sensitive. "premium member" does not grant
		// Premium.
		var isPremium = roleClaims.Contains("Premium Member", StringComparer.Ordinal);

		return new UserProfileDto(
			Sub: user.FindFirst("sub")?.Value ?? user.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? "",
			Name: user.FindFirst("name")?.Value ?? user.FindFirst(ClaimTypes.Name)?.Value ?? "",
			Email: user.FindFirst("email")?.Value ?? user.FindFirst(ClaimTypes.Email)?.Value ?? "",
			Phone: user.FindFirst("phone_number")?.Value ?? "",
			AvatarUrl: user.FindFirst("picture")?.Value ?? "",
			Address: "",
			City: "",
			IsPremium: isPremium,
			PremiumExpiry: ReadPremiumExpiryClaim(user),
			AccessToken: accessToken,
			Roles: roleClaims);
	}

	private static IReadOnlyList<string> ReadRoleClaims(ClaimsPrincipal principal)
	{
		var namespacedRoles = principal.FindAll("https://claims.garrelor.com/role").Select(c => c.Value);
		var standardRoles = principal.FindAll("http://schemas.microsoft.com/ws/2008/06/identity/claims/role").Select(c => c.Value);

		// Namespaced roles come first. Blank values are dropped, and duplicates that appear in
		// both namespaces are kept once.
		return namespacedRoles
			.Concat(standardRoles)
			.Where(v => !string.IsNullOrWhiteSpace(v))
			.Distinct(StringComparer.Ordinal)
			.ToList();
	}

	private static DateTime? ReadPremiumExpiryClaim(ClaimsPrincipal principal)
	{
		var raw = principal.FindFirst("https://claims.garrelor.com/premium_expiry")?.Value;
		if (string.IsNullOrWhiteSpace(raw))
			return null;

		// A value with no offset is taken as UTC. An unparseable value yields null instead of
		// throwing.
		return DateTime.TryParse(raw, CultureInfo.InvariantCulture,
			DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var dt)
			? dt
			: null;
	}

	/// <summary>
	/// Shared <see cref="HttpClient"/> for the native Apple token exchange
	/// (the one direct-HTTPS call to <c>POST /oauth/token</c>). A single instance is
	/// reused across the app lifetime to avoid socket exhaustion. The caller's
	/// <c>CancellationToken</c> governs cancellation.
	/// </summary>
	private static readonly HttpClient s_tokenExchangeHttpClient = new();

}
