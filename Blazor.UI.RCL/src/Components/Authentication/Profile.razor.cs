/*
 * Code-behind for the authorized profile page. It loads the user's profile and then starts the
 * subscription and plan loads without awaiting them; each load re-renders the page when it
 * finishes. The user can edit and save the profile. A chosen picture is read into a data URL for
 * the cropper, cropped to a 512-pixel square and uploaded. Subscription actions ask the
 * subscription service for a checkout or portal session, open the returned URL through JS interop
 * and report the outcome through a shared banner message and tone. The remaining helpers turn the
 * profile and subscription state into the labels and CSS classes used by the markup.
 */
using System.Linq.Expressions;
using Blazor.Model.SessionData;
using Blazor.Services.Api.Subscription;
using Blazor.Services.Api.Users;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Authentication;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Services.Auth;
using Cropper.Blazor.Components;
using Cropper.Blazor.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.Users;

namespace Blazor.UI.RCL.Components.Authentication;

/// <summary>
/// Profile Razor component
/// </summary>
[Authorize]
[Route("/profile")]
public partial class Profile : ApplicationComponentBase
{
  /// <summary>
  /// 8 MiB cap passed to OpenReadStream. A larger file makes the read throw, and
  /// OnProfileImageSelected catches that and shows it as a toast.
  /// </summary>
  private const long MaxProfileImageBytes = 8 * 1024 * 1024;

  #region Properties

  [Inject]
  private SessionData SessionData { get; set; } = default!;

  [Inject]
  private INotificationEventService NotificationService { get; set; } = default!;

  [Inject]
  private ILogger<Profile> Logger { get; set; } = default!;

  [Inject]
  private IUrlLauncherService UrlLauncherService { get; set; } = default!;

  [Inject]
  private IConfiguration Configuration { get; set; } = default!;

  [Inject]
  private IJSRuntime JS { get; set; } = default!;

  [Inject]
  private NavigationManager Navigation { get; set; } = default!;

  [Inject]
  private ISubscriptionApiService SubscriptionService { get; set; } = default!;

  [Inject]
  private IUserProfileApiService ProfileService { get; set; } = default!;

  [Inject]
  private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

  [Inject]
  private IAuthService AuthService { get; set; } = default!;

  [Inject]
  private IStringLocalizer<AppRes> localizer { get; set; } = default!;

  [Parameter]
  [SupplyParameterFromQuery(Name = "subscription")]
  public string? SubscriptionResult { get; set; }

  [Parameter]
  [SupplyParameterFromQuery(Name = "session_id")]
  public string? CheckoutSessionId { get; set; }

  [CascadingParameter]
  private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

  /// <summary>
  /// Starts as an empty DTO so the form can bind before loading. It is replaced only when a service
  /// call returns a non-null profile.
  /// </summary>
  private UserProfileDto _profile = new();
  private UserSubscriptionDto? _subscription;
  private bool _isLoading = true;
  private bool _isLoadingSubscription = true;
  private bool _isSaving;
  private bool _isUploadingProfileImage;
  private bool _isProcessingSubscription;
  /// <summary>
  /// Banner text and tone shared by the subscription actions. Each action clears the text before it
  /// starts, and ApplySubscriptionReturnMessage sets it from the query string.
  /// </summary>
  private string _subscriptionMessage = string.Empty;
  private SubscriptionBannerTone _subscriptionBannerTone = SubscriptionBannerTone.Success;
  private List<SubscriptionPlanDto>? _availablePlans;
  /// <summary>
  /// Holds the picked image until it is cropped and uploaded, or until CancelPendingProfileImage
  /// clears it.
  /// </summary>
  private string? _pendingProfileImageDataUrl;
  private string? _pendingProfileImageName;
  /// <summary>
  /// Reset to null whenever a new image is picked, so UploadCroppedProfileImageAsync does nothing
  /// until the cropper reference is set again.
  /// </summary>
  private CropperComponent? _profileImageCropper;
  /// <summary>
  /// The "N" format gives 32 hex digits without hyphens, so each component instance gets its own
  /// input id.
  /// </summary>
  private readonly string _profileImageInputId = $"profile-image-{Guid.NewGuid():N}";
  /// <summary>
  /// An aspect ratio of 1 keeps the crop box square, matching the 512x512 output. Rotation and
  /// scaling are turned off, and only zooming and moving the crop box are allowed.
  /// </summary>
  private readonly Options _profileCropperOptions = new()
  {
    AspectRatio = 1,
    ViewMode = ViewMode.Viewmode1,
    DragMode = "crop",
    AutoCropArea = 0.85M,
    CheckCrossOrigin = false,
    Responsive = true,
    Restore = true,
    Modal = true,
    Guides = true,
    Center = true,
    Highlight = true,
    Background = false,
    AutoCrop = true,
    Movable = true,
    Rotatable = false,
    Scalable = false,
    Zoomable = true,
    ZoomOnTouch = true,
    ZoomOnWheel = true,
    CropBoxMovable = true,
    CropBoxResizable = true,
    ToggleDragModeOnDblclick = true
  };

  private enum SubscriptionBannerTone
  {
    Success,
    Warning,
    Error
  }

  /// <summary>
  /// True while loading or when no subscription is known. It becomes false only once a loaded
  /// subscription reports that billing is disabled.
  /// </summary>
  private bool ShouldShowSubscriptionSection
  {
    get { return _isLoadingSubscription || _subscription == null || _subscription.BillingEnabled; }
  }

  #endregion

  /// <summary>
  /// Runs on every parameter update, including query-string changes, so coming back to the page
  /// after checkout refreshes the banner.
  /// </summary>
  protected override void OnParametersSet()
  {
    ApplySubscriptionReturnMessage();
  }

  protected override async Task OnInitializedAsync()
  {
    try
    {
      // If no cascading auth state is supplied, awaiting the null task throws. The catch below
      // logs that as a profile load error.
      await AuthenticationStateTask!;
      var profile = await ProfileService.GetProfileAsync();
      if (profile != null)
      {
        _profile = profile;
      }

      // Fire-and-forget: both loaders catch their own exceptions and call StateHasChanged
      // themselves. As a result, _isLoading turns false before they complete.
      _ = LoadSubscriptionAsync();
      _ = LoadPlansAsync();
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error loading user profile");
      NotificationService.ShowToast(EToastType.Danger, "Error loading profile", "Profile");
    }
    finally
    {
      _isLoading = false;
    }
  }

  private async Task LoadSubscriptionAsync()
  {
    try
    {
      // Shows the cached subscription at once. A non-null result from the service then replaces it
      // and refreshes the cache; a null result keeps the cached value.
      if (SessionData.HasLoadedSubscription)
      {
        _subscription = SessionData.CurrentUserSubscription;
      }

      var subscription = await SubscriptionService.GetSubscriptionAsync();
      if (subscription != null)
      {
        _subscription = subscription;
        SessionData.SetCurrentUserSubscription(subscription);
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error loading subscription");
    }
    finally
    {
      // Cleared even on failure, so the section stops showing its loading state.
      _isLoadingSubscription = false;
      StateHasChanged();
    }
  }

  private async Task LoadPlansAsync()
  {
    try
    {
      _availablePlans = await SubscriptionService.GetPlansAsync();
      StateHasChanged();
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error loading subscription plans");
    }
  }

  /// <summary>
  /// Starts checkout for the chosen plan and passes IsOneTime through. The absolute profile URL
  /// serves as both the success and the cancel return address.
  /// </summary>
  private async Task OnPlanSelected(SubscriptionPlanDto plan)
  {
    _isProcessingSubscription = true;
    _subscriptionMessage = string.Empty;

    try
    {
      var returnUrl = Navigation.ToAbsoluteUri("/profile").ToString();
      var session = await SubscriptionService.CreateCheckoutSessionAsync(
        plan.StripePriceId, returnUrl, returnUrl, plan.IsOneTime);

      if (session != null && !string.IsNullOrEmpty(session.CheckoutUrl))
      {
        _subscriptionMessage = localizer["CheckoutOpening"];
        _subscriptionBannerTone = SubscriptionBannerTone.Success;
        // Renders the opening banner before the interop call, so the message is visible while the
        // new tab opens.
        StateHasChanged();

        // The JS identifier "open" resolves to window.open, so checkout opens in a new tab.
        await JS.InvokeVoidAsync("open", session.CheckoutUrl, "_blank");
      }
      else
      {
        _subscriptionMessage = localizer["CheckoutError"];
        _subscriptionBannerTone = SubscriptionBannerTone.Error;
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error starting checkout for plan {PlanId}", plan.Id);
      _subscriptionMessage = $"{localizer["CheckoutError"]} ({ex.Message})";
      _subscriptionBannerTone = SubscriptionBannerTone.Error;
    }
    finally
    {
      _isProcessingSubscription = false;
    }
  }

  /// <summary>
  /// Unlike OnInitializedAsync, this awaits the subscription reload in sequence. The flags are
  /// reset after the profile call rather than in a finally block.
  /// </summary>
  private async Task RefreshProfile()
  {
    _isLoading = true;
    _isLoadingSubscription = true;
    StateHasChanged();

    try
    {
      var profile = await ProfileService.GetProfileAsync();
      if (profile != null)
      {
        _profile = profile;
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error refreshing profile");
    }

    _isLoading = false;
    StateHasChanged();

    await LoadSubscriptionAsync();
  }

  /// <summary>
  /// Sends the bound _profile. On success the server's returned copy replaces it; a null result
  /// shows the error toast and leaves the edits in place.
  /// </summary>
  private async Task SaveProfile()
  {
    _isSaving = true;

    try
    {
      var updated = await ProfileService.UpdateProfileAsync(_profile);
      if (updated != null)
      {
        _profile = updated;
        NotificationService.ShowToast(EToastType.Success, localizer["ProfileSaved"], "Profile");
      }
      else
      {
        NotificationService.ShowToast(EToastType.Danger, localizer["ProfileSaveError"], "Profile");
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error saving profile");
      NotificationService.ShowToast(EToastType.Danger,
        string.IsNullOrWhiteSpace(ex.Message) ? localizer["ProfileSaveError"] : ex.Message, "Profile");
    }
    finally
    {
      _isSaving = false;
    }
  }

  /// <summary>
  /// Only the first validation message is shown as a toast. If there is no message, nothing is
  /// shown.
  /// </summary>
  private void HandleInvalidProfileSubmit(EditContext editContext)
  {
    var firstMessage = editContext.GetValidationMessages().FirstOrDefault();
    if (!string.IsNullOrWhiteSpace(firstMessage))
    {
      NotificationService.ShowToast(EToastType.Warning, firstMessage, "Validation");
    }
  }

  private async Task OnProfileImageSelected(InputFileChangeEventArgs args)
  {
    var file = args.File;
    if (file == null)
    {
      return;
    }

    try
    {
      // Awaited before reading the file, so a failure to prepare the cropper also ends in the
      // catch and no pending image is set.
      await JS.InvokeVoidAsync("astroAppAssets.ensureCropperReady");

      await using var stream = file.OpenReadStream(MaxProfileImageBytes);
      using var buffer = new MemoryStream();
      await stream.CopyToAsync(buffer);

      // Builds a data URL of the form "data:<type>;base64,<bytes>". It falls back to image/jpeg
      // when the browser reports no content type.
      _pendingProfileImageDataUrl =
        $"data:{(string.IsNullOrWhiteSpace(file.ContentType) ? "image/jpeg" : file.ContentType)};base64,{Convert.ToBase64String(buffer.ToArray())}";
      _pendingProfileImageName = file.Name;
      _profileImageCropper = null;
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error uploading profile picture");
      NotificationService.ShowToast(EToastType.Danger,
        string.IsNullOrWhiteSpace(ex.Message) ? "Unable to prepare profile picture." : ex.Message, "Profile Picture");
    }
  }

  /// <summary>
  /// Needs both a pending image and a bound cropper, otherwise it returns silently. A null profile
  /// from the upload keeps the pending image and shows no toast.
  /// </summary>
  private async Task UploadCroppedProfileImageAsync()
  {
    const int targetSize = 512;

    if (string.IsNullOrWhiteSpace(_pendingProfileImageDataUrl) || _profileImageCropper == null)
    {
      return;
    }

    _isUploadingProfileImage = true;

    try
    {
      var croppedDataUrl = await _profileImageCropper.GetCroppedCanvasDataURLAsync(
        new GetCroppedCanvasOptions
        {
          Width = targetSize,
          Height = targetSize
        },
        "image/png",
        1f);

      // Removes everything up to and including the first comma (the data URL header). If there is
      // no comma, the whole string is decoded as base64.
      var base64Marker = croppedDataUrl.IndexOf(',');
      var base64 = base64Marker < 0 ? croppedDataUrl : croppedDataUrl[(base64Marker + 1)..];

      var bytes = Convert.FromBase64String(base64);
      await using var stream = new MemoryStream(bytes);
      // Keeps only the stem of the picked name, so "me.png" is uploaded as "me.jpg". With no name
      // it uses "profile-picture.jpg".
      var fileName = Path.GetFileNameWithoutExtension(_pendingProfileImageName ?? "profile-picture");
      var profile = await ProfileService.UploadProfileImageAsync(stream, $"{fileName}.jpg", "image/jpeg");

      if (profile != null)
      {
        _profile = profile;
        NotificationService.ShowToast(EToastType.Success, "Profile picture updated.", "Profile Picture");
        CancelPendingProfileImage();
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error uploading cropped profile picture");
      NotificationService.ShowToast(EToastType.Danger,
        string.IsNullOrWhiteSpace(ex.Message) ? "Unable to upload profile picture." : ex.Message, "Profile Picture");
    }
    finally
    {
      _isUploadingProfileImage = false;
    }
  }

  /// <summary>
  /// Shares _isUploadingProfileImage with the upload, so both picture actions report as busy
  /// through the same flag.
  /// </summary>
  private async Task RemoveProfileImageAsync()
  {
    _isUploadingProfileImage = true;

    try
    {
      var profile = await ProfileService.RemoveProfileImageAsync();
      if (profile != null)
      {
        _profile = profile;
        NotificationService.ShowToast(EToastType.Success, "Profile picture removed.", "Profile Picture");
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error removing profile picture");
      NotificationService.ShowToast(EToastType.Danger,
        string.IsNullOrWhiteSpace(ex.Message) ? "Unable to remove profile picture." : ex.Message, "Profile Picture");
    }
    finally
    {
      _isUploadingProfileImage = false;
    }
  }

  /// <summary>
  /// Drops the pending image and the cropper reference. It is also called after a successful
  /// upload.
  /// </summary>
  private void CancelPendingProfileImage()
  {
    _pendingProfileImageDataUrl = null;
    _pendingProfileImageName = null;
    _profileImageCropper = null;
  }

  /// <summary>
  /// Opens the account security page under the configured Keycloak authority. A missing or blank
  /// setting shows a toast instead of opening anything.
  /// </summary>
  private async Task ChangePassword()
  {
    try
    {
      // The trailing slash is trimmed so the appended path does not produce a double slash.
      var authority = Configuration["Keycloak:Authority"]?.TrimEnd('/');
      if (string.IsNullOrWhiteSpace(authority))
      {
        NotificationService.ShowToast(EToastType.Danger, "Password management is not configured.", "Profile");
        return;
      }

      var accountConsoleUrl = $"{authority}/account/#/security/signingin";
      await UrlLauncherService.OpenUrlAsync(accountConsoleUrl);
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error opening change password page");
      NotificationService.ShowToast(EToastType.Danger, "Unable to open the password change page.", "Profile");
    }
  }

  /// <summary>
  /// Uses the custom provider's logout when that provider is registered, and otherwise the auth
  /// service.
  /// </summary>
  private async Task SignOut()
  {
    try
    {
      if (AuthenticationStateProvider is CustomAuthenticationStateProvider customProvider)
      {
        await customProvider.LogoutAsync();
      }
      else
      {
        await AuthService.SignOutAsync();
      }

      // Navigates home only when not running in the browser; in the browser this method performs
      // no navigation.
      if (!OperatingSystem.IsBrowser())
      {
        Navigation.NavigateTo("/", forceLoad: false);
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error during sign out");
    }
  }

  /// <summary>
  /// Matching ignores case and accepts both spellings of cancelled. Any other non-blank value
  /// leaves the banner unchanged.
  /// </summary>
  private void ApplySubscriptionReturnMessage()
  {
    if (string.IsNullOrWhiteSpace(SubscriptionResult))
    {
      return;
    }

    if (string.Equals(SubscriptionResult, "success", StringComparison.OrdinalIgnoreCase))
    {
      _subscriptionMessage = localizer["SubscriptionCheckoutSuccess"];
      _subscriptionBannerTone = SubscriptionBannerTone.Success;
      return;
    }

    if (string.Equals(SubscriptionResult, "cancelled", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(SubscriptionResult, "canceled", StringComparison.OrdinalIgnoreCase))
    {
      _subscriptionMessage = localizer["SubscriptionCheckoutCancelled"];
      _subscriptionBannerTone = SubscriptionBannerTone.Warning;
    }
  }

  /// <summary>
  /// Fetches the plans again and picks the first plan whose Interval is "month". With no such plan,
  /// or a null list, it shows the no-plans banner.
  /// </summary>
  private async Task StartSubscription()
  {
    _isProcessingSubscription = true;
    _subscriptionMessage = string.Empty;

    try
    {
      var plans = await SubscriptionService.GetPlansAsync();
      var defaultPlan = plans?.FirstOrDefault(p => p.Interval == "month");

      if (defaultPlan == null)
      {
        _subscriptionMessage = localizer["NoPlansAvailable"];
        _subscriptionBannerTone = SubscriptionBannerTone.Error;
        return;
      }

      var returnUrl = Navigation.ToAbsoluteUri("/profile").ToString();
      var session = await SubscriptionService.CreateCheckoutSessionAsync(
        defaultPlan.StripePriceId, returnUrl, returnUrl);

      if (session != null && !string.IsNullOrEmpty(session.CheckoutUrl))
      {
        _subscriptionMessage = localizer["CheckoutOpening"];
        _subscriptionBannerTone = SubscriptionBannerTone.Success;
        StateHasChanged();

        await JS.InvokeVoidAsync("open", session.CheckoutUrl, "_blank");
      }
      else
      {
        _subscriptionMessage = localizer["CheckoutError"];
        _subscriptionBannerTone = SubscriptionBannerTone.Error;
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error starting subscription");
      _subscriptionMessage = $"{localizer["CheckoutError"]} ({ex.Message})";
      _subscriptionBannerTone = SubscriptionBannerTone.Error;
    }
    finally
    {
      _isProcessingSubscription = false;
    }
  }

  /// <summary>
  /// Opens the billing portal in the current tab ("_self"). A missing portal URL and an exception
  /// both show the same portal error.
  /// </summary>
  private async Task ManageSubscription()
  {
    _isProcessingSubscription = true;
    _subscriptionMessage = string.Empty;

    try
    {
      var returnUrl = Navigation.ToAbsoluteUri("/profile").ToString();
      var session = await SubscriptionService.CreatePortalSessionAsync(returnUrl);

      if (session != null && !string.IsNullOrEmpty(session.PortalUrl))
      {
        await JS.InvokeVoidAsync("open", session.PortalUrl, "_self");
      }
      else
      {
        _subscriptionMessage = localizer["PortalError"];
        _subscriptionBannerTone = SubscriptionBannerTone.Error;
      }
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "Error opening customer portal");
      _subscriptionMessage = localizer["PortalError"];
      _subscriptionBannerTone = SubscriptionBannerTone.Error;
    }
    finally
    {
      _isProcessingSubscription = false;
    }
  }

  /// <summary>
  /// Uses the first letters of the first two words of the full name, so "mary ann smith" gives
  /// "MA". If the name is blank it uses the user name's first two characters ("alex" gives "AL",
  /// "x" gives "X"), and if that is also blank it returns "AM".
  /// </summary>
  private string GetProfileInitials()
  {
    var source = string.Join(' ', new[] { _profile.FirstName, _profile.LastName }
      .Where(value => !string.IsNullOrWhiteSpace(value))).Trim();

    if (string.IsNullOrWhiteSpace(source))
    {
      source = _profile.UserName;
    }

    if (string.IsNullOrWhiteSpace(source))
    {
      return "AM";
    }

    var parts = source.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length >= 2)
    {
      return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
    }

    return source[..Math.Min(2, source.Length)].ToUpperInvariant();
  }

  /// <summary>
  /// A null Bio counts as 0, and the label's limit is fixed at 250, e.g. "42/250".
  /// </summary>
  private string GetBioCounterLabel()
  {
    var currentLength = _profile.Bio?.Length ?? 0;
    return $"{currentLength}/{250}";
  }

  /// <summary>
  /// Warning gives yellow, Error gives red, and Success or any other tone gives green.
  /// </summary>
  private string GetSubscriptionMessageCssClass()
  {
    return _subscriptionBannerTone switch
    {
      SubscriptionBannerTone.Warning =>
        "bg-yellow-50 text-yellow-800 dark:bg-yellow-900/30 dark:text-yellow-200",
      SubscriptionBannerTone.Error =>
        "bg-red-50 text-red-800 dark:bg-red-900 dark:text-red-200",
      _ =>
        "bg-green-50 text-green-800 dark:bg-green-900 dark:text-green-200"
    };
  }

  /// <summary>
  /// Checks in order: no subscription, lifetime, Stripe subscription (scheduled cancellation first,
  /// then status), trial, and finally gray. GetSubscriptionStatusText uses the same order so colour
  /// and text stay paired.
  /// </summary>
  private string GetSubscriptionStatusColor()
  {
    if (_subscription == null)
    {
      return "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200";
    }

    if (_subscription.IsLifetime)
    {
      return "bg-green-100 text-green-800 dark:bg-green-900 dark:text-green-200";
    }

    if (_subscription.HasStripeSubscription)
    {
      if (_subscription.IsScheduledForCancellation)
      {
        return "bg-yellow-100 text-yellow-800 dark:bg-yellow-900 dark:text-yellow-200";
      }

      return _subscription.Status switch
      {
        SubscriptionStatusDto.PastDue =>
          "bg-yellow-100 text-yellow-800 dark:bg-yellow-900 dark:text-yellow-200",
        SubscriptionStatusDto.Canceled =>
          "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200",
        SubscriptionStatusDto.Expired =>
          "bg-red-100 text-red-800 dark:bg-red-900 dark:text-red-200",
        _ =>
          "bg-green-100 text-green-800 dark:bg-green-900 dark:text-green-200"
      };
    }

    if (_subscription.IsTrial)
    {
      return "bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200";
    }

    return "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200";
  }

  /// <summary>
  /// A lifetime subscription shows the active-subscription text. Lifetime wins over every other
  /// flag because it is checked first.
  /// </summary>
  private string GetSubscriptionStatusText()
  {
    if (_subscription == null)
    {
      return localizer["StatusNone"];
    }

    if (_subscription.IsLifetime)
    {
      return localizer["StatusActiveSubscription"];
    }

    if (_subscription.HasStripeSubscription)
    {
      if (_subscription.IsScheduledForCancellation)
      {
        return localizer["StatusCanceling"];
      }

      return _subscription.Status switch
      {
        SubscriptionStatusDto.PastDue => localizer["StatusPastDue"],
        SubscriptionStatusDto.Canceled => localizer["StatusCanceled"],
        SubscriptionStatusDto.Expired => localizer["StatusExpired"],
        _ => localizer["StatusActiveSubscription"]
      };
    }

    if (_subscription.IsTrial)
    {
      return localizer["StatusTrial"];
    }

    return localizer["StatusNone"];
  }

  /// <summary>
  /// Maps a given status directly, without the lifetime or trial precedence used by
  /// GetSubscriptionStatusColor. Unknown values get gray.
  /// </summary>
  private string GetStatusColor(SubscriptionStatusDto status)
  {
    return status switch
    {
      SubscriptionStatusDto.Active =>
        "bg-green-100 text-green-800 dark:bg-green-900 dark:text-green-200",
      SubscriptionStatusDto.Trialing =>
        "bg-blue-100 text-blue-800 dark:bg-blue-900 dark:text-blue-200",
      SubscriptionStatusDto.PastDue =>
        "bg-yellow-100 text-yellow-800 dark:bg-yellow-900 dark:text-yellow-200",
      SubscriptionStatusDto.Canceled =>
        "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200",
      SubscriptionStatusDto.Expired =>
        "bg-red-100 text-red-800 dark:bg-red-900 dark:text-red-200",
      _ =>
        "bg-gray-100 text-gray-800 dark:bg-gray-700 dark:text-gray-200"
    };
  }

  /// <summary>
  /// Unknown status values fall back to the no-subscription text.
  /// </summary>
  private string GetStatusText(SubscriptionStatusDto status)
  {
    return status switch
    {
      SubscriptionStatusDto.Active => localizer["StatusActive"],
      SubscriptionStatusDto.Trialing => localizer["StatusTrial"],
      SubscriptionStatusDto.PastDue => localizer["StatusPastDue"],
      SubscriptionStatusDto.Canceled => localizer["StatusCanceled"],
      SubscriptionStatusDto.Expired => localizer["StatusExpired"],
      _ => localizer["StatusNone"]
    };
  }

  /// <summary>
  /// ToLocalTime treats an Unspecified kind as UTC. TimeSpan.Days truncates, so 1.9 days gives 1,
  /// and past dates are clamped to 0.
  /// </summary>
  private int GetDaysRemaining(DateTime endDate)
  {
    var localEnd = endDate.ToLocalTime();
    var days = (localEnd - DateTime.Now).Days;
    return Math.Max(0, days);
  }
}
