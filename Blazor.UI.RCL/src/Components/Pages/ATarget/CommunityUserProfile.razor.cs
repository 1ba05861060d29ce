/*
 * Backs a Blazor page that shows one community user's public profile and lets the viewer act on
 * it. Each time parameters are set, the profile is fetched by user name into `_profile`, which
 * most other helpers read to build link chips, metrics, filtered target lists and dialog text.
 * Actions such as follow, direct message, review reporting and sharing call the community target
 * service, then update local state and show a toast. In the browser, a render after a link
 * carrying `openInApp=true` attempts to open the native app, at most once per parameter set. The
 * followers and following dialogs share a single set of user-list state fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class CommunityUserProfile : ApplicationComponentBase
    {
        /// <summary>
        /// Null before the first load, after a blank user name and after a failed load; most
        /// helpers check for null before reading it.
        /// </summary>
        private CommunityPublicUserProfileDto? _profile;
        private bool _isLoading;
        private string? _error;
        private string? _messageBody;
        private string? _targetSearch;
        private bool _showOpenCollaborationOnly;
        private bool _showDirectMessageComposer;
        private bool _showMetricsOnMobile;
        private bool _showUserListModal;
        private bool _showReviewsModal;
        private bool _isUserListLoading;
        /// <summary>
        /// OnAfterRenderAsync runs after every render, so this flag stops the app-open attempt from
        /// repeating; OnParametersSetAsync resets it.
        /// </summary>
        private bool _appOpenAttemptedFromWebLink;
        private string? _userListError;
        private string _userListTitle = "Users";
        /// <summary>
        /// Shared by the followers and following dialogs; each load replaces the list, and closing
        /// the dialog clears it.
        /// </summary>
        private List<CommunityPublicUserLookupDto> _userList = [];

        /// <summary>
        /// Only an explicit true triggers the app-open attempt; a missing value or false does
        /// nothing.
        /// </summary>
        [SupplyParameterFromQuery(Name = "openInApp")]
        public bool? OpenInAppQuery { get; set; }

        /// <summary>
        /// Read by NavigateBack, which unescapes it and uses it only when it passes the local-path
        /// check.
        /// </summary>
        [SupplyParameterFromQuery]
        public string? ReturnUrl { get; set; }

        [SupplyParameterFromQuery]
        public string? ReturnLabel { get; set; }

        [Inject]
        private IClipboardService ClipboardService { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        private IAstroManagerLinkService AstroManagerLinkService { get; set; } = default!;

        [Inject]
        private INotificationEventService NotificationService { get; set; } = default!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        private ICommunityTargetApiService CommunityTargetService { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Trimmed before the profile lookup and URL-escaped whenever it is put into a path.
        /// </summary>
        [Parameter]
        public string UserName { get; set; } = string.Empty;

        protected override async Task OnParametersSetAsync()
        {
            // Re-arms the app-open attempt, so arriving at a new user with openInApp=true tries
            // again.
            _appOpenAttemptedFromWebLink = false;
            // Runs on every parameter change, so moving from one profile to another reloads the
            // data in this same component instance.
            await LoadAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // JS interop is used only when running in the browser runtime; on other hosts the
            // method returns early.
            if (!OperatingSystem.IsBrowser())
            {
                return;
            }

            if (OpenInAppQuery == true && !_appOpenAttemptedFromWebLink)
            {
                _appOpenAttemptedFromWebLink = true;
                // The user name is escaped so it fits in one path segment, e.g. "jane doe" becomes
                // "/targets/community/users/jane%20doe".
                var appPath = "/targets/community/users/" + Uri.EscapeDataString(UserName);
                // Passes the custom-scheme URL, the plain app path and 1400 to the script
                // function; the script defines how it uses them.
                await JSRuntime.InvokeVoidAsync(
                    "astroManagerAttemptOpen",
                    AstroManagerLinkService.ToCustomSchemeUrl(appPath),
                    appPath,
                    1400);
            }
        }

        private async Task LoadAsync()
        {
            // A blank name sets the error without calling the service, and _isLoading is left
            // unchanged.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                _profile = null;
                _error = "A public username is required.";
                return;
            }

            try
            {
                _isLoading = true;
                // Clearing the error first keeps a message from an earlier user from showing
                // during and after a successful load.
                _error = null;
                _profile = await CommunityTargetService.GetPublicCommunityUserProfileAsync(UserName.Trim());
            }
            catch (Exception ex)
            {
                // Any exception's message becomes the page-level error, and the profile is dropped
                // so the page doesn't show stale data.
                _error = ex.Message;
                _profile = null;
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator always clears.
                _isLoading = false;
            }
        }

        /// <summary>
        /// The meta section is shown only if at least one chip survives normalization.
        /// </summary>
        private static bool HasCommunityProfileMeta(CommunityPublicUserProfileDto profile)
        {
            return GetCommunityProfileLinks(profile).Count > 0;
        }

        /// <summary>
        /// Chips always come in the order Website, Instagram, AstroBin, Picastro, and each is added
        /// only when its value normalizes to something non-blank. The Picastro chip has no Url, so
        /// its IsLink is false and it is shown as a label rather than a link.
        /// </summary>
        private static List<CommunityProfileLinkChip> GetCommunityProfileLinks(CommunityPublicUserProfileDto profile)
        {
            List<CommunityProfileLinkChip> links = [];
            var website = NormalizeWebsiteUrl(profile.WebsiteUrl);
            if (!string.IsNullOrWhiteSpace(website))
            {
                links.Add(new CommunityProfileLinkChip { Label = "Website", Url = website, Title = website });
            }

            var instagram = NormalizeSocialUrl(profile.InstagramHandleOrUrl, "instagram.com");
            if (!string.IsNullOrWhiteSpace(instagram))
            {
                links.Add(new CommunityProfileLinkChip { Label = "Instagram", Url = instagram, Title = instagram });
            }

            var astroBin = NormalizeAstroBinUrl(profile.AstroBinHandleOrUrl);
            if (!string.IsNullOrWhiteSpace(astroBin))
            {
                links.Add(new CommunityProfileLinkChip { Label = "AstroBin", Url = astroBin, Title = astroBin });
            }

            // The Picastro name is shown as text only and gets no URL normalization; only its
            // surrounding whitespace is trimmed.
            if (!string.IsNullOrWhiteSpace(profile.PicastroUserName))
            {
                links.Add(new CommunityProfileLinkChip
                {
                    Label = "Picastro: " + profile.PicastroUserName.Trim(),
                    Title = "Picastro username"
                });
            }

            return links;
        }

        /// <summary>
        /// forceLoad makes the browser do a full navigation, so external sites load directly and
        /// don't go through the app router.
        /// </summary>
        private void OpenProfileMetaLink(string? url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                NavigationManager.NavigateTo(url, forceLoad: true);
            }
        }

        private static string? NormalizeWebsiteUrl(string? value)
        {
            var trimmed = value?.Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
            {
                return null;
            }

            if (!trimmed.Contains("://", StringComparison.Ordinal))
            {
                trimmed = "https://" + trimmed;
            }

            return ToHttpUrl(trimmed);
        }

        private static string? NormalizeSocialUrl(string? value, string host)
        {
            var trimmed = value?.Trim().TrimStart('@');
            if (string.IsNullOrWhiteSpace(trimmed))
            {
                return null;
            }

            if (trimmed.Contains("://", StringComparison.Ordinal))
            {
                return ToHttpUrl(trimmed);
            }

            return "https://" + host + "/" + trimmed;
        }

        private static string? NormalizeAstroBinUrl(string? value)
        {
            var trimmed = value?.Trim().TrimStart('@');
            if (string.IsNullOrWhiteSpace(trimmed))
            {
                return null;
            }

            if (trimmed.Contains("://", StringComparison.Ordinal))
            {
                return ToHttpUrl(trimmed);
            }

            return "https://www.astrobin.com/users/" + trimmed + "/";
        }

        /// <summary>
        /// A null result means the input was relative, could not be parsed, or used a scheme other
        /// than http or https; callers then leave out the chip.
        /// </summary>
        private static string? ToHttpUrl(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? uri.ToString()
                : null;
        }

        /// <summary>
        /// A user can't follow their own profile. The service returns the updated profile, which
        /// replaces _profile, so the follow state and the toast text come from the server's answer.
        /// </summary>
        private async Task ToggleFollowAsync()
        {
            if (_profile is null || _profile.IsCurrentUser)
            {
                return;
            }

            try
            {
                _error = null;
                _profile = await CommunityTargetService.ToggleCommunityUserFollowAsync(_profile.UserName);
                NotificationService.ShowToast(
                    EToastType.Success,
                    _profile.IsFollowedByCurrentUser ? "User followed." : "User unfollowed.",
                    "Profile",
                    5000);
            }
            catch (Exception ex)
            {
                // A failure leaves _profile as it was and is shown as a toast, not as the
                // page-level error.
                NotificationService.ShowToast(EToastType.Error, ex.Message, "Profile", 5000);
            }
        }

        /// <summary>
        /// The sequence is built lazily, so _profile must be non-null when it is enumerated. Share
        /// is always listed, and the follow item appears only for other users, with a label that
        /// matches the current follow state.
        /// </summary>
        private IEnumerable<AmDropdownItem> GetProfileActionMenuItems()
        {
            yield return new AmDropdownItem
            {
                Id = "share-profile",
                Text = "Share",
                IconCss = "e-icons e-link"
            };

            if (!_profile!.IsCurrentUser)
            {
                yield return new AmDropdownItem
                {
                    Id = "toggle-follow",
                    Text = _profile.IsFollowedByCurrentUser ? "Unfollow" : "Follow"
                };
            }
        }

        /// <summary>
        /// These ids must match those yielded by GetProfileActionMenuItems; an unknown id is
        /// ignored.
        /// </summary>
        private async Task HandleProfileActionSelected(string itemId)
        {
            switch (itemId)
            {
                case "toggle-follow":
                    await ToggleFollowAsync();
                    break;
                case "share-profile":
                    await CopyProfileLinkAsync();
                    break;
            }
        }

        private async Task StartConversationAsync()
        {
            // Nothing is sent unless a profile is loaded, it allows direct messages, and the body
            // is not blank.
            if (_profile is null || !_profile.CanDirectMessage || string.IsNullOrWhiteSpace(_messageBody))
            {
                return;
            }

            try
            {
                _error = null;
                var thread = await CommunityTargetService.CreateDirectMessageThreadAsync(new CommunityDirectMessageThreadCreateDto
                {
                    RecipientUserName = _profile.UserName,
                    MessageBody = _messageBody!
                });

                // The draft and composer are cleared only after the thread is created, so a failed
                // send keeps the typed text.
                _messageBody = null;
                _showDirectMessageComposer = false;
                NotificationService.ShowToast(
                    EToastType.Success,
                    "Direct message started.",
                    "Profile",
                    5000);
                // Opens the messages page on the new thread using the id the service returned.
                NavigationManager.NavigateTo($"/messages?threadId={thread.Id}");
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(EToastType.Error, ex.Message, "Profile", 5000);
            }
        }

        private void ToggleOpenCollaborationOnly()
        {
            _showOpenCollaborationOnly = !_showOpenCollaborationOnly;
        }

        /// <summary>
        /// When the filter is off, this returns the profile's own list. When it is on, it returns a
        /// new filtered list.
        /// </summary>
        private IReadOnlyList<CommunityTargetDto> GetVisibleProfileTargets()
        {
            if (_profile is null)
            {
                return [];
            }

            if (!_showOpenCollaborationOnly)
            {
                return _profile.Targets;
            }

            return _profile.Targets
                .Where(IsCollaborationProfileTarget)
                .ToList();
        }

        private bool IsCollaborationProfileTarget(CommunityTargetDto target)
        {
            if (_profile is null)
            {
                return false;
            }

            // A target counts as a collaboration if it has an open project, has at least one
            // accepted partner, or lists this profile's user among its collaboration members.
            return target.HasOpenCollaborationProject
                || target.AcceptedCollaborationPartnerCount > 0
                || target.CollaborationMembers.Any(member => member.UserId == _profile.UserId);
        }

        private void ToggleDirectMessageComposer()
        {
            _showDirectMessageComposer = !_showDirectMessageComposer;
        }

        private string GetCollaborationReviewMetricValue()
        {
            // A null profile makes the comparison false, so the method falls through to "-".
            if (_profile?.ReceivedCollaborationReviews.Count > 0)
            {
                var average = _profile.ReceivedCollaborationReviews.Average(review => review.CollaborationRating);
                // The average is rounded to one decimal in the current culture, e.g. ratings 4 and
                // 5 give "4.5★".
                return $"{average:0.0}★";
            }

            return "-";
        }

        private void ToggleMetricsOnMobile()
        {
            _showMetricsOnMobile = !_showMetricsOnMobile;
        }

        private void NavigateBack()
        {
            // The query value is unescaped and trimmed, then accepted only if
            // AstroManagerLinkParser.IsLocalPath approves it; otherwise the fallback is community
            // search.
            var returnUrl = string.IsNullOrWhiteSpace(ReturnUrl) ? null : Uri.UnescapeDataString(ReturnUrl).Trim();
            if (returnUrl is not null && AstroManagerLinkParser.IsLocalPath(returnUrl))
            {
                NavigationManager.NavigateTo(returnUrl);
                return;
            }

            NavigationManager.NavigateTo("/targets/community");
        }

        private string GetBackLabel()
        {
            // A custom label is unescaped for display; without one, the default search label is
            // used.
            return string.IsNullOrWhiteSpace(ReturnLabel)
                ? "Back to Community Search"
                : Uri.UnescapeDataString(ReturnLabel);
        }

        /// <summary>
        /// This page's own path, given as returnUrl to pages opened from here so their back button
        /// returns to this profile.
        /// </summary>
        private string GetProfileReturnUrl()
        {
            return "/targets/community/users/" + Uri.EscapeDataString(UserName);
        }

        private string GetProfileReturnLabel()
        {
            // Gives "@" plus the loaded user name, e.g. "@jane", and a generic label while no
            // profile is loaded.
            return string.IsNullOrWhiteSpace(_profile?.UserName)
                ? "Community Profile"
                : "@" + _profile.UserName;
        }

        /// <summary>
        /// The user name is preferred over PublicLabel. Two or more space-separated words give the
        /// first letters of the first two words, e.g. "Jane Doe" gives "JD". A single word gives
        /// its first two characters, e.g. "orion" gives "OR" and "x" gives "X". Blank input gives
        /// "AM".
        /// </summary>
        private static string GetProfileInitials(CommunityPublicUserProfileDto profile)
        {
            var source = string.IsNullOrWhiteSpace(profile.UserName) ? profile.PublicLabel : profile.UserName;
            if (string.IsNullOrWhiteSpace(source))
            {
                return "AM";
            }

            var parts = source.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                return (parts[0][0].ToString() + parts[1][0]).ToUpperInvariant();
            }

            return source[..Math.Min(2, source.Length)].ToUpperInvariant();
        }

        private int GetTotalUpvotes()
        {
            // Sums over all targets, whether or not the collaboration filter is on; it gives 0
            // with no profile.
            return _profile?.Targets.Sum(target => target.UpvoteCount) ?? 0;
        }

        /// <summary>
        /// Hours use TotalHours, so values beyond a day keep counting up. For example, 5400 gives
        /// "1h 30m", 90000 gives "25h 0m", 150 gives "2m", 42.6 gives "43s", and 0 or less gives
        /// "0h".
        /// </summary>
        private static string FormatExposureTotal(double totalSeconds)
        {
            if (totalSeconds <= 0)
            {
                return "0h";
            }

            var timeSpan = TimeSpan.FromSeconds(totalSeconds);
            if (timeSpan.TotalHours >= 1)
            {
                return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
            }

            if (timeSpan.TotalMinutes >= 1)
            {
                return $"{(int)timeSpan.TotalMinutes}m";
            }

            return $"{Math.Round(totalSeconds):0}s";
        }

        private string GetTotalImagingTime()
        {
            // Adds up exposure over every target of the profile, not just the visible ones.
            var total = _profile?.Targets.Sum(target => target.CurrentExposureTotalSeconds) ?? 0d;
            return FormatExposureTotal(total);
        }

        private async Task OpenFollowersAsync()
        {
            if (_profile is null)
            {
                return;
            }

            // The dialog opens in a loading state with an empty list before the await, so it can
            // show progress while the request runs.
            _showUserListModal = true;
            _isUserListLoading = true;
            _userListError = null;
            _userListTitle = _profile.PublicLabel + " followers";
            _userList.Clear();

            try
            {
                // Asks for at most 200 followers.
                var users = await CommunityTargetService.GetPublicCommunityUserFollowersAsync(_profile.UserName, 200);
                _userList = users.ToList();
            }
            catch (Exception ex)
            {
                // On failure the error is shown inside the dialog and the list stays empty.
                _userListError = ex.Message;
            }
            finally
            {
                _isUserListLoading = false;
            }
        }

        /// <summary>
        /// Mirrors OpenFollowersAsync but loads the accounts this user follows, with a "follows"
        /// title.
        /// </summary>
        private async Task OpenFollowingAsync()
        {
            if (_profile is null)
            {
                return;
            }

            _showUserListModal = true;
            _isUserListLoading = true;
            _userListError = null;
            _userListTitle = _profile.PublicLabel + " follows";
            _userList.Clear();

            try
            {
                var users = await CommunityTargetService.GetPublicCommunityUserFollowingAsync(_profile.UserName, 200);
                _userList = users.ToList();
            }
            catch (Exception ex)
            {
                _userListError = ex.Message;
            }
            finally
            {
                _isUserListLoading = false;
            }
        }

        private void OpenReviewsDialog()
        {
            if (_profile is null)
            {
                return;
            }

            _showReviewsModal = true;
        }

        private void CloseReviewsDialog()
        {
            _showReviewsModal = false;
        }

        /// <summary>
        /// Puts every user-list field back to its initial value, so the next opening starts clean.
        /// </summary>
        private void CloseUserListModal()
        {
            _showUserListModal = false;
            _isUserListLoading = false;
            _userListError = null;
            _userListTitle = "Users";
            _userList.Clear();
        }

        private void OpenCommunityUserProfile(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                return;
            }

            var targetUrl = $"/targets/community/users/{Uri.EscapeDataString(userName)}?returnUrl={Uri.EscapeDataString(GetProfileReturnUrl())}&returnLabel={Uri.EscapeDataString(GetProfileReturnLabel())}";
            NavigationManager.NavigateTo(targetUrl);
        }

        private void OpenCommunityTarget(Guid communityTargetId)
        {
            // The empty Guid is treated as no target and ignored.
            if (communityTargetId == Guid.Empty)
            {
                return;
            }

            var targetUrl = $"/targets/community/{communityTargetId}?returnUrl={Uri.EscapeDataString(GetProfileReturnUrl())}&returnLabel={Uri.EscapeDataString(GetProfileReturnLabel())}";
            NavigationManager.NavigateTo(targetUrl);
        }

        /// <summary>
        /// Every report is filed with reason Other. After a successful report, the profile is
        /// reloaded so the review data reflects the server, and the reviews dialog is set to be
        /// shown.
        /// </summary>
        private async Task ReportCollaborationReviewAsync(Guid reviewId)
        {
            try
            {
                await CommunityTargetService.ReportCollaborationReviewAsync(reviewId, new CommunityTargetCollaborationReviewReportCreateDto
                {
                    Reason = CommunityTargetCollaborationReviewReportReason.Other
                });

                NotificationService.ShowToast(
                    EToastType.Success,
                    "Review reported.",
                    "Profile",
                    5000);

                await LoadAsync();
                _showReviewsModal = true;
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(
                    EToastType.Error,
                    ex.Message,
                    "Profile",
                    5000);
            }
        }

        private async Task CopyProfileLinkAsync()
        {
            if (_profile is null)
            {
                return;
            }

            try
            {
                // The link service turns the app path into the web URL that is shared; the user
                // name is added as it stands.
                var shareUrl = AstroManagerLinkService.ToAppPreferredWebUrl("/targets/community/users/" + _profile.UserName);
                await ClipboardService.SetTextAsync(shareUrl);
                NotificationService.ShowToast(
                    EToastType.Success,
                    "Community profile link copied to clipboard.",
                    "Copy Link",
                    5000);
            }
            catch (Exception ex)
            {
                NotificationService.ShowToast(
                    EToastType.Error,
                    ex.Message,
                    "Copy Link",
                    5000);
            }
        }

        /// <summary>
        /// Same rules as GetProfileInitials, but PublicLabel is preferred over the user name here.
        /// </summary>
        private static string GetUserInitials(CommunityPublicUserLookupDto user)
        {
            var source = string.IsNullOrWhiteSpace(user.PublicLabel) ? user.UserName : user.PublicLabel;
            if (string.IsNullOrWhiteSpace(source))
            {
                return "AM";
            }

            var parts = source.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                return (parts[0][0].ToString() + parts[1][0]).ToUpperInvariant();
            }

            return source[..Math.Min(2, source.Length)].ToUpperInvariant();
        }

        /// <summary>
        /// With reviews, this gives a count with a plural suffix and the average, e.g. "1 review •
        /// Average 5.0★" or "3 reviews • Average 4.3★".
        /// </summary>
        private string GetReviewsDialogSubtitle()
        {
            if (_profile is null)
            {
                return "Recent collaboration feedback.";
            }

            if (_profile.ReceivedCollaborationReviews.Count == 0)
            {
                return "No collaboration reviews yet.";
            }

            return $"{_profile.ReceivedCollaborationReviews.Count} review{(_profile.ReceivedCollaborationReviews.Count == 1 ? string.Empty : "s")} • Average {GetCollaborationReviewMetricValue()}";
        }

        private static string? GetReviewProjectLabel(CommunityTargetCollaborationReviewDto review)
        {
            // The community target name is preferred over the collaboration project title. A null
            // result tells the caller to show no project label.
            var targetName = !string.IsNullOrWhiteSpace(review.CommunityTargetName)
                ? review.CommunityTargetName
                : review.CollaborationProjectTitle;

            if (!string.IsNullOrWhiteSpace(targetName))
            {
                return "Collab Project: " + targetName;
            }

            return null;
        }

        private static string FormatLocalizedDateTime(DateTime value)
        {
            // Converts to local time, then formats with the current culture's short date and time
            // pattern "g".
            return value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// One profile link or label chip; IsLink tells a clickable URL chip from a text-only chip
        /// such as Picastro.
        /// </summary>
        private sealed class CommunityProfileLinkChip
        {
            public required string Label { get; init; }

            public string? Url { get; init; }

            public required string Title { get; init; }

            public bool IsLink => !string.IsNullOrWhiteSpace(Url);
        }
    }
}
