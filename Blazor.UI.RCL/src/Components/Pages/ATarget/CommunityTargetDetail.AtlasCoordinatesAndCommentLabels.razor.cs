/*
 * Builds sky-atlas framing overlays and small coordinate calculations for collaboration
 * applications. It also formats coordinates, exposures, grades and comment author labels, renders
 * comment bodies with linked @mentions, and keeps the field-of-view comparison picks valid. Most
 * members read the loaded `_detail` (target coordinates, owner id, collaboration summary), and
 * return strings, CSS class lists or overlay lists for the markup to bind. An applicant rig
 * snapshot supplies its own center and frame, falling back to the owner's center. The comparison
 * state is shared: `_fovComparisonLeftUserId` and `_fovComparisonRightUserId`, plus the expanded,
 * loading and interactive-ready flags that the toggle and ready handlers update together.
 */
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Globalization;
using Blazored.FluentValidation;
using Cropper.Blazor.Extensions;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Shared.Model.Common;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;
using Shared.Services.Helper;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Ixveto.Blazor.Masonry;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Owner center in RA hours and Dec degrees; before `_detail` is loaded it is (0, 0), so
    /// overlays built then sit at the origin.
    /// </summary>
    private (double RightAscensionHours, double DeclinationDegrees) GetOwnerApplicationAtlasCenter()
        => _detail is null
            ? (0d, 0d)
            : (_detail.Target.RightAscension, _detail.Target.Declination);

    /// <summary>
    /// The applicant center is used only when both RA and Dec are present; a snapshot with just one
    /// of them falls back to the owner's center entirely.
    /// </summary>
    private (double RightAscensionHours, double DeclinationDegrees) GetApplicantApplicationAtlasCenter(ApplicantRigSnapshot snapshot)
    {
        if (snapshot.RightAscension.HasValue && snapshot.Declination.HasValue)
        {
            return (snapshot.RightAscension.Value, snapshot.Declination.Value);
        }

        return GetOwnerApplicationAtlasCenter();
    }

    /// <summary>
    /// Centers count as distinct beyond 0.01 degrees (36 arcseconds). A snapshot with no
    /// coordinates reuses the owner center and gives a separation of 0, so this is false.
    /// </summary>
    private bool ApplicationAtlasUsesDistinctCenters(ApplicantRigSnapshot snapshot)
    {
        var ownerCenter = GetOwnerApplicationAtlasCenter();
        var applicantCenter = GetApplicantApplicationAtlasCenter(snapshot);
        return GetCoordinateSeparationDegrees(ownerCenter, applicantCenter) > 0.01;
    }

    /// <summary>
    /// Label choice runs display name, then user name, then "Applicant framing", skipping null or
    /// whitespace values at each step.
    /// </summary>
    private List<MiniSkyAtlasFovOverlay> BuildApplicationAtlasOverlays(
        CommunityTargetCollaborationApplicationDto application,
        ApplicantRigSnapshot snapshot)
        => BuildApplicationAtlasOverlays(
            !string.IsNullOrWhiteSpace(application.ApplicantDisplayName)
                ? application.ApplicantDisplayName
                : !string.IsNullOrWhiteSpace(application.ApplicantUserName)
                    ? application.ApplicantUserName
                    : "Applicant framing",
            snapshot);

    /// <summary>
    /// Returns the owner overlay first, then the applicant overlay; each is added only when its
    /// frame has positive width and height, so the list may hold zero, one or two entries.
    /// </summary>
    private List<MiniSkyAtlasFovOverlay> BuildApplicationAtlasOverlays(
        string applicantLabel,
        ApplicantRigSnapshot snapshot)
    {
        var overlays = new List<MiniSkyAtlasFovOverlay>();
        var ownerFrameSizes = GetOwnerReferenceFrameSizeArcmin();
        // Arcminutes become degrees by dividing by 60, e.g. a 90 × 60 arcmin frame becomes 1.5 ×
        // 1.0 degrees.
        if (ownerFrameSizes.WidthArcmin > 0d && ownerFrameSizes.HeightArcmin > 0d)
        {
            var ownerCenter = GetOwnerApplicationAtlasCenter();
            overlays.Add(new MiniSkyAtlasFovOverlay
            {
                Name = "Owner framing",
                Color = "#06b6d4",
                CenterRaHours = ownerCenter.RightAscensionHours,
                CenterDecDegrees = ownerCenter.DeclinationDegrees,
                WidthDegrees = ownerFrameSizes.WidthArcmin / 60d,
                HeightDegrees = ownerFrameSizes.HeightArcmin / 60d,
                RotationDegrees = GetOwnerEffectiveFramingRotationDegrees()
            });
        }

        // The applicant size goes through CalculateCoveredFrameSizeArcmin with panel counts and
        // overlap per axis before the same /60 conversion, and its rotation is passed through
        // NormalizeDegrees.
        if (snapshot.FrameFovWidthArcmin > 0
            && snapshot.FrameFovHeightArcmin > 0)
        {
            var applicantCenter = GetApplicantApplicationAtlasCenter(snapshot);
            overlays.Add(new MiniSkyAtlasFovOverlay
            {
                Name = applicantLabel,
                Color = "#f59e0b",
                CenterRaHours = applicantCenter.RightAscensionHours,
                CenterDecDegrees = applicantCenter.DeclinationDegrees,
                WidthDegrees = CalculateCoveredFrameSizeArcmin(snapshot.FrameFovWidthArcmin, snapshot.MosaicPanelsX, snapshot.MosaicOverlapPercent) / 60d,
                HeightDegrees = CalculateCoveredFrameSizeArcmin(snapshot.FrameFovHeightArcmin, snapshot.MosaicPanelsY, snapshot.MosaicOverlapPercent) / 60d,
                RotationDegrees = NormalizeDegrees(snapshot.RotationDegrees)
            });
        }

        return overlays;
    }

    /// <summary>
    /// RA is averaged as a circular mean: each hour angle becomes a unit vector and the summed
    /// vector's angle is taken. For 23h and 1h the angles are 345° and 15°, the sines cancel, and
    /// atan2 gives 0h rather than the naive 12h.
    /// </summary>
    private static (double RightAscensionHours, double DeclinationDegrees) GetCoordinateMidpoint(
        (double RightAscensionHours, double DeclinationDegrees) first,
        (double RightAscensionHours, double DeclinationDegrees) second)
    {
        var firstRaRadians = first.RightAscensionHours * Math.PI / 12d;
        var secondRaRadians = second.RightAscensionHours * Math.PI / 12d;
        var cosineSum = Math.Cos(firstRaRadians) + Math.Cos(secondRaRadians);
        var sineSum = Math.Sin(firstRaRadians) + Math.Sin(secondRaRadians);
        // Exactly opposite RAs (e.g. 0h and 12h) sum to a near-zero vector with no defined angle,
        // so the first RA is kept.
        var raRadians = Math.Abs(cosineSum) < 1e-9 && Math.Abs(sineSum) < 1e-9
            ? firstRaRadians
            : Math.Atan2(sineSum, cosineSum);
        // Atan2 returns angles in (-π, π]; adding 2π keeps the result within 0–24 hours.
        if (raRadians < 0)
        {
            raRadians += Math.PI * 2d;
        }

        // Declination is a plain arithmetic mean, with no wrap handling.
        return (
            raRadians * 12d / Math.PI,
            (first.DeclinationDegrees + second.DeclinationDegrees) / 2d);
    }

    /// <summary>
    /// Flat-sky separation estimate: RA difference in degrees scaled by the cosine of the mean
    /// declination, combined with the Dec difference by Pythagoras. It suits small separations such
    /// as the 0.01-degree test above.
    /// </summary>
    private static double GetCoordinateSeparationDegrees(
        (double RightAscensionHours, double DeclinationDegrees) first,
        (double RightAscensionHours, double DeclinationDegrees) second)
    {
        // Hours times 15 gives degrees. The difference is folded to at most 180 so it crosses 0h
        // correctly: 23.9h vs 0.1h gives 357, which becomes 3 degrees.
        var deltaRaHours = Math.Abs(first.RightAscensionHours - second.RightAscensionHours) * 15d;
        if (deltaRaHours > 180d)
        {
            deltaRaHours = 360d - deltaRaHours;
        }

        var meanDecRadians = ((first.DeclinationDegrees + second.DeclinationDegrees) / 2d) * Math.PI / 180d;
        // At Dec 60° the cosine is 0.5, so that 3-degree RA gap counts as 1.5 degrees on the sky.
        var deltaRaAngular = deltaRaHours * Math.Cos(meanDecRadians);
        var deltaDec = second.DeclinationDegrees - first.DeclinationDegrees;
        return Math.Sqrt((deltaRaAngular * deltaRaAngular) + (deltaDec * deltaDec));
    }

    /// <summary>
    /// Returns null when the focal length is missing or not positive. A missing or non-positive
    /// barlow/reducer factor counts as 1; e.g. 800 mm with 0.8 gives 640 mm.
    /// </summary>
    private static double? GetApplicationEffectiveFocalLengthMm(ApplicantRigSnapshot snapshot)
    {
        if (!snapshot.TelescopeFocalLengthMm.HasValue || snapshot.TelescopeFocalLengthMm.Value <= 0d)
        {
            return null;
        }

        var multiplier = snapshot.BarlowReducer.HasValue && snapshot.BarlowReducer.Value > 0d
            ? snapshot.BarlowReducer.Value
            : 1d;
        return snapshot.TelescopeFocalLengthMm.Value * multiplier;
    }

    /// <summary>
    /// The owned-target card needs both ownership and a scheduled target id to link to.
    /// </summary>
    private bool CanOpenOwnedTargetCard => _detail?.Target.IsOwnedByCurrentUser == true
        && _detail.Target.ScheduledTargetId.HasValue;

    /// <summary>
    /// Either target ownership or the project's CanManage flag grants project settings access.
    /// </summary>
    private bool CanManageProjectSettings => _detail?.Target.IsOwnedByCurrentUser == true
        || _detail?.CollaborationProject?.CanManage == true;

    /// <summary>
    /// RA is held in hours; the helper receives degrees, hence the factor of 15. Both formatters
    /// follow the session's current coordinate format.
    /// </summary>
    private string FormatCommunityTargetRa(double rightAscension)
        => CoordinateHelper.FormatRa(rightAscension * 15d, SessionData.CurrentCoordinateFormat, 0);

    private string FormatCommunityTargetDec(double declination)
        => CoordinateHelper.FormatDec(declination, SessionData.CurrentCoordinateFormat, 0);

    /// <summary>
    /// Flipping the session format changes the output of both coordinate formatters and the
    /// framing-compare labels.
    /// </summary>
    private void ToggleCoordinateFormat()
    {
        SessionData.ToggleFormat();
    }

    /// <summary>
    /// "--" is shown until framing-compare overlay coordinates exist.
    /// </summary>
    private string GetFramingCompareRaLabel()
        => _framingCompareOverlayCoordinates.HasValue
            ? FormatCommunityTargetRa(_framingCompareOverlayCoordinates.Value.Ra)
            : "--";

    private string GetFramingCompareDecLabel()
        => _framingCompareOverlayCoordinates.HasValue
            ? FormatCommunityTargetDec(_framingCompareOverlayCoordinates.Value.Dec)
            : "--";

    /// <summary>
    /// Any exception from the clipboard call is caught and its message shown as an error toast
    /// under the same title, so a failed copy never propagates to the caller.
    /// </summary>
    private async Task CopyCoordinateAsync(string value, string label)
    {
        try
        {
            await ClipboardService.SetTextAsync(value);
            NotificationService.ShowToast(EToastType.Success, $"{label} copied to clipboard.", $"Copy {label}", timeout: 5000);
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, $"Copy {label}", timeout: 5000);
        }
    }

    /// <summary>
    /// One decimal in the user's culture; a missing magnitude renders as "-".
    /// </summary>
    private static string FormatMagnitude(double? value)
        => value.HasValue ? value.Value.ToString("0.0", CultureInfo.CurrentCulture) : "-";

    /// <summary>
    /// Only the current total passes zeroAsHours: true; the planned total uses
    /// FormatExposureTotal's default.
    /// </summary>
    private static string FormatExposureProgress(double currentExposureSeconds, double plannedExposureSeconds)
        => $"{FormatExposureTotal(currentExposureSeconds, zeroAsHours: true)} / {FormatExposureTotal(plannedExposureSeconds)}";

    private static string FormatFovDimensions(CommunityTargetDto target)
        => FormatFovDimensions(target.MinFovWidthArcmin, target.MaxFovWidthArcmin, target.MinFovHeightArcmin, target.MaxFovHeightArcmin);

    /// <summary>
    /// Display names win whenever any exist; otherwise enum names are listed, and "-" is shown when
    /// both are null or empty.
    /// </summary>
    private static string FormatRelevantFilterSummary(
        IReadOnlyList<ECameraFilter>? filters,
        IReadOnlyList<string>? displayNames)
    {
        if (displayNames is { Count: > 0 })
        {
            return string.Join(", ", displayNames);
        }

        if (filters is null || filters.Count == 0)
        {
            return "-";
        }

        return string.Join(", ", filters.Select(filter => filter.ToString()));
    }

    private string GetCommentPrimaryLabel(CommunityTargetCommentDto comment)
    {
        if (!string.IsNullOrWhiteSpace(comment.UserName))
        {
            return $"@{comment.UserName}";
        }

        return comment.UserDisplayName ?? "Unknown";
    }

    /// <summary>
    /// The secondary label appears only when both names exist and differ beyond letter case, so
    /// "Ann" and "ann" show one label.
    /// </summary>
    private static bool ShouldShowCommentSecondaryLabel(CommunityTargetCommentDto comment)
        => !string.IsNullOrWhiteSpace(comment.UserName)
           && !string.IsNullOrWhiteSpace(comment.UserDisplayName)
           && !string.Equals(comment.UserDisplayName, comment.UserName, StringComparison.OrdinalIgnoreCase);

    private static string GetCommentSecondaryLabel(CommunityTargetCommentDto comment)
        => comment.UserDisplayName ?? string.Empty;

    /// <summary>
    /// Like the primary label, but without a user name it falls back to the display name or an
    /// empty string, never "Unknown".
    /// </summary>
    private string GetCommentHandle(CommunityTargetCommentDto comment)
    {
        if (!string.IsNullOrWhiteSpace(comment.UserName))
        {
            return $"@{comment.UserName}";
        }

        return GetCommentSecondaryLabel(comment);
    }

    /// <summary>
    /// Initials come from the user name, else the display name, with a leading "@" and outer spaces
    /// removed. Two or more words give the first letter of the first two ("jane doe" → "JD"); one
    /// word gives up to two characters ("m" → "M").
    /// </summary>
    private static string GetCommentAvatarText(CommunityTargetCommentDto comment)
    {
        var value = (comment.UserName ?? comment.UserDisplayName ?? "Unknown").TrimStart('@').Trim();
        // A user name of only spaces is not null, so it wins the ?? chain and then trims to empty,
        // giving "?".
        if (string.IsNullOrWhiteSpace(value))
        {
            return "?";
        }

        var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
        {
            return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
        }

        return value[..Math.Min(2, value.Length)].ToUpperInvariant();
    }

    /// <summary>
    /// Same initials rules as comment avatars, using the suggestion's user name, then its public
    /// label.
    /// </summary>
    private static string GetMentionAvatarText(CommunityPublicUserLookupDto suggestion)
    {
        var value = (suggestion.UserName ?? suggestion.PublicLabel ?? "Unknown").TrimStart('@').Trim();
        if (string.IsNullOrWhiteSpace(value))
        {
            return "?";
        }

        var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
        {
            return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
        }

        return value[..Math.Min(2, value.Length)].ToUpperInvariant();
    }

    private static string GetProjectInviteAvatarText(CommunityPublicUserLookupDto suggestion)
        => GetMentionAvatarText(suggestion);

    /// <summary>
    /// Owner styling is checked first, so the owner's own comments get the owner modifier rather
    /// than the current-user one.
    /// </summary>
    private string GetCommentAuthorClass(CommunityTargetCommentDto comment)
    {
        var baseClass = "community-comment__author";
        if (_detail?.Target.OwnerUserId == comment.UserId)
        {
            return $"{baseClass} community-comment__author--owner";
        }

        return comment.IsOwnedByCurrentUser
            ? $"{baseClass} community-comment__author--current"
            : baseClass;
    }

    /// <summary>
    /// Classes are joined with spaces; owner and current-user modifiers are exclusive, with owner
    /// taking precedence.
    /// </summary>
    private string GetCommentAvatarButtonClass(CommunityTargetCommentDto comment, bool small = false)
    {
        var classes = new List<string> { "community-comment__avatar" };
        if (small)
        {
            classes.Add("community-comment__avatar--small");
        }

        if (!string.IsNullOrWhiteSpace(comment.UserProfileImageUrl))
        {
            classes.Add("community-comment__avatar--image");
        }

        if (_detail?.Target.OwnerUserId == comment.UserId)
        {
            classes.Add("community-comment__avatar--owner");
        }
        else if (comment.IsOwnedByCurrentUser)
        {
            classes.Add("community-comment__avatar--current");
        }

        return string.Join(' ', classes);
    }

    /// <summary>
    /// Only exactly 1 is singular; 0 reads "0 replies".
    /// </summary>
    private static string GetReplyCountLabel(int replyCount)
        => replyCount == 1 ? "1 reply" : $"{replyCount} replies";

    /// <summary>
    /// Any status other than Active hides the body behind the deleted text; GetCommentBodyClass
    /// applies the same test.
    /// </summary>
    private static string GetRenderedCommentBody(CommunityTargetCommentDto comment)
    {
        return comment.Status != CommunityTargetCommentStatus.Active
            ? "This comment was deleted."
            : comment.Body;
    }

    private static string GetCommentBodyClass(CommunityTargetCommentDto comment)
        => comment.Status != CommunityTargetCommentStatus.Active
            ? "community-comment__body--deleted"
            : "community-comment__body--visible";

    /// <summary>
    /// Null counts as 0 characters against CommentCharacterLimit.
    /// </summary>
    private static string GetCommentCharacterCountLabel(string? value)
        => $"{(value ?? string.Empty).Length} / {CommentCharacterLimit}";

    /// <summary>
    /// ToLocalTime treats Unspecified kinds as UTC; "g" gives the culture's short date and time,
    /// "d" below gives only the short date.
    /// </summary>
    private static string FormatUserTimestamp(DateTime value)
        => value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);

    private static string FormatUserDate(DateTime value)
        => value.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);

    private MarkupString RenderCommentBody(string? body)
    {
        var content = body ?? string.Empty;
        if (string.IsNullOrWhiteSpace(content))
        {
            return new MarkupString(string.Empty);
        }

        var builder = new StringBuilder();
        var lastIndex = 0;
        foreach (Match match in System.Text.RegularExpressions.Regex.Matches(
                     content,
                     @"(?<![\w@])@(?<username>[A-Za-z0-9._-]{3,64})"))
        {
            if (match.Index > lastIndex)
            {
                builder.Append(System.Text.Encodings.Web.HtmlEncoder.Default.Encode(content[lastIndex..match.Index]).Replace("\n", "<br />"));
            }

            var username = match.Groups["username"].Value;
            var value = match.Value;
            // The profile link carries a return URL to the comments section and a back label that
            // includes the target name when loaded; each query value is escaped separately.
            var url = $"/targets/community/users/{Uri.EscapeDataString(username)}?returnUrl={Uri.EscapeDataString(GetCurrentRelativeUriWithSection(CommentsSectionId))}&returnLabel={Uri.EscapeDataString(_detail is null ? "Back to target" : $"Back to target: {_detail.Target.Name}")}";
            builder.Append($"<a class=\"community-comment__mention\" href=\"{url}\">{System.Text.Encodings.Web.HtmlEncoder.Default.Encode(value)}</a>");
            // Moving lastIndex past the match makes the next plain segment start right after the
            // mention, e.g. "hi @star_gazer!" yields "hi ", one link, then "!".
            lastIndex = match.Index + match.Length;
        }

        // Appends the text after the last mention, or the whole body when nothing matched.
        if (lastIndex < content.Length)
        {
            builder.Append(System.Text.Encodings.Web.HtmlEncoder.Default.Encode(content[lastIndex..]).Replace("\n", "<br />"));
        }

        return new MarkupString(builder.ToString());
    }

    /// <summary>
    /// Joins with " • ", e.g. "Panel 2 • Ha • " plus the formatted exposure; the panel part is
    /// omitted when no panel number is set.
    /// </summary>
    private static string GetContributionGoalLabel(CommunityTargetCollaborationContributorGoalDto goal)
    {
        var parts = new List<string>();
        if (goal.PanelNumber.HasValue)
        {
            parts.Add($"Panel {goal.PanelNumber.Value}");
        }

        parts.Add(goal.FilterName);
        parts.Add(FormatExposureTime(goal.ExposureTimeSeconds));
        return string.Join(" • ", parts);
    }

    /// <summary>
    /// A planned total of zero or less returns 0 to avoid dividing by zero. The result is rounded
    /// to one decimal and not capped, so 5400 of 3600 seconds gives 150.0.
    /// </summary>
    private static double GetImagingGoalCompletionPercent(CommunityTargetImagingGoalDto goal)
    {
        if (goal.PlannedExposureTotalSeconds <= 0)
        {
            return 0;
        }

        return Math.Round((goal.CurrentExposureTotalSeconds / goal.PlannedExposureTotalSeconds) * 100d, 1);
    }

    /// <summary>
    /// A blank or unrecognised-to-empty band displays as "E".
    /// </summary>
    private static string FormatMinGradeBand(string? gradeBand)
    {
        var normalized = NormalizeGradeBand(gradeBand);
        return string.IsNullOrWhiteSpace(normalized) ? "E" : normalized;
    }

    /// <summary>
    /// Bands other than A–E after normalization get the neutral slate style.
    /// </summary>
    private static string GetMinimumGradeBadgeClass(string? gradeBand)
        => NormalizeGradeBand(gradeBand) switch
        {
            "A" => "inline-flex items-center rounded-full border border-emerald-300/40 bg-emerald-500/10 px-2.5 py-1 text-[11px] font-semibold text-emerald-700 dark:border-emerald-400/30 dark:text-emerald-200",
            "B" => "inline-flex items-center rounded-full border border-cyan-300/40 bg-cyan-500/10 px-2.5 py-1 text-[11px] font-semibold text-cyan-700 dark:border-cyan-400/30 dark:text-cyan-200",
            "C" => "inline-flex items-center rounded-full border border-amber-300/40 bg-amber-500/10 px-2.5 py-1 text-[11px] font-semibold text-amber-700 dark:border-amber-400/30 dark:text-amber-200",
            "D" => "inline-flex items-center rounded-full border border-orange-300/40 bg-orange-500/10 px-2.5 py-1 text-[11px] font-semibold text-orange-700 dark:border-orange-400/30 dark:text-orange-200",
            "E" => "inline-flex items-center rounded-full border border-rose-300/40 bg-rose-500/10 px-2.5 py-1 text-[11px] font-semibold text-rose-700 dark:border-rose-400/30 dark:text-rose-200",
            _ => "inline-flex items-center rounded-full border border-slate-300/40 bg-slate-500/10 px-2.5 py-1 text-[11px] font-semibold text-slate-700 dark:border-slate-400/30 dark:text-slate-200"
        };

    private static string GetContributionGoalCardClass(double percentage)
        => $"{ProgressDisplayHelper.GetProgressSoftPanelClass(percentage)} dark:border-opacity-70";

    /// <summary>
    /// Lists contributors with accepted exposure, plus the owner even at zero. The owner sorts
    /// first, then by exposure descending, then by display name or user name; a missing project or
    /// summary yields an empty list.
    /// </summary>
    private List<CommunityTargetCollaborationContributionDto> GetFovComparisonContributors()
        => _detail?.CollaborationProject?.ContributionSummary?
               .Where(c => c.AcceptedExposureSeconds > 0
                           || c.UserId == _detail?.Target.OwnerUserId)
               .OrderByDescending(c => c.UserId == _detail?.Target.OwnerUserId)
               .ThenByDescending(c => c.AcceptedExposureSeconds)
               .ThenBy(c => c.DisplayName ?? c.UserName)
               .ToList()
           ?? [];

    /// <summary>
    /// Uses the stored left pick when still present, otherwise the first contributor, which is the
    /// owner when listed.
    /// </summary>
    private CommunityTargetCollaborationContributionDto? SelectedFovComparisonLeftContributor
        => GetFovComparisonContributors().FirstOrDefault(c => c.UserId == _fovComparisonLeftUserId)
           ?? GetFovComparisonContributors().FirstOrDefault();

    /// <summary>
    /// Uses the stored right pick, else the second contributor, else the first, so a single
    /// contributor appears on both sides.
    /// </summary>
    private CommunityTargetCollaborationContributionDto? SelectedFovComparisonRightContributor
        => GetFovComparisonContributors().FirstOrDefault(c => c.UserId == _fovComparisonRightUserId)
           ?? GetFovComparisonContributors().Skip(1).FirstOrDefault()
           ?? GetFovComparisonContributors().FirstOrDefault();

    /// <summary>
    /// Repairs stored picks against the current contributor list. With no contributors both are
    /// cleared; a missing left pick becomes the owner or the first entry.
    /// </summary>
    private void EnsureFovComparisonSelection()
    {
        var contributors = GetFovComparisonContributors();
        if (contributors.Count == 0)
        {
            _fovComparisonLeftUserId = null;
            _fovComparisonRightUserId = null;
            return;
        }

        if (_fovComparisonLeftUserId is null
            || contributors.All(c => c.UserId != _fovComparisonLeftUserId.Value))
        {
            _fovComparisonLeftUserId = contributors.FirstOrDefault(c => c.UserId == _detail?.Target.OwnerUserId)?.UserId
                                       ?? contributors[0].UserId;
        }

        // A right pick that no longer exists is dropped so the next step can choose a new one.
        if (_fovComparisonRightUserId is not null
            && contributors.All(c => c.UserId != _fovComparisonRightUserId.Value))
        {
            _fovComparisonRightUserId = null;
        }

        // The right side avoids duplicating the left: with [owner A, B] and right equal to A, it
        // becomes B. With only one contributor both end up equal.
        if (_fovComparisonRightUserId is null || _fovComparisonRightUserId == _fovComparisonLeftUserId)
        {
            _fovComparisonRightUserId = contributors.FirstOrDefault(c => c.UserId != _fovComparisonLeftUserId)?.UserId
                                       ?? contributors[0].UserId;
        }
    }

    /// <summary>
    /// Expanding shows the loading state with a render before the atlas comparison is applied.
    /// Collapsing restores the saved overlay state and clears the loading and interactive-ready
    /// flags.
    /// </summary>
    private async Task ToggleFovComparisonExpandedAsync()
    {
        _fovComparisonExpanded = !_fovComparisonExpanded;
        if (_fovComparisonExpanded)
        {
            _isCollaborationFovAtlasLoading = true;
            await InvokeAsync(StateHasChanged);
            await ApplyCollaborationFovComparisonAtlasAsync();
            return;
        }

        RestoreCollaborationFovOverlayState();
        _isCollaborationFovAtlasLoading = false;
        _isCollaborationFovSkyAtlasInteractiveReady = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The ready flag is set even while collapsed, but the comparison is applied only when the
    /// panel is expanded.
    /// </summary>
    private async Task HandleCollaborationFovSkyAtlasInteractiveReadyAsync()
    {
        _isCollaborationFovSkyAtlasInteractiveReady = true;
        if (_fovComparisonExpanded)
        {
            await ApplyCollaborationFovComparisonAtlasAsync();
        }
    }
}
