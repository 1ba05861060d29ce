/*
 * Returns the community target results as a new list ordered by the component's current sort field
 * and direction, held in _sortField and _sortAscending. Each case picks a primary key, then breaks
 * ties with more keys so rows with equal values keep a fixed order between calls. The input list
 * is not reordered, because every branch builds a new list with ToList.
 */
using Blazor.UI.RCL.Services;
using Syncfusion.Blazor.Grids;
using Microsoft.AspNetCore.SignalR.Client;
using Shared.Model.DTO;
using Shared.Model.DTO.ATarget;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetResultList : ApplicationComponentBase, IDisposable
{
   /// <summary>
   /// Null nullable values become double.MaxValue when ascending and double.MinValue when
   /// descending, so targets without a value sink to the end in both directions; for example,
   /// magnitudes 5.0, null, 8.0 give 5.0, 8.0, null ascending and 8.0, 5.0, null descending. Apart
   /// from the Name case, ties fall back to Name in ascending order, even for descending sorts.
   /// Descending upvote, comment and default sorts also use the other count, in descending order,
   /// before Name. Any field without its own case sorts by last community activity, and targets
   /// with no activity use their creation time instead.
   /// </summary>
   private List<CommunityTargetDto> SortTargets(List<CommunityTargetDto> targets) => _sortField switch
   {
      CommunityTargetResultSortField.Upvotes =>
         _sortAscending
            ? targets.OrderBy(t => t.UpvoteCount).ThenBy(t => t.Name).ToList()
            : targets.OrderByDescending(t => t.UpvoteCount).ThenByDescending(t => t.CommentCount).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.Comments =>
         _sortAscending
            ? targets.OrderBy(t => t.CommentCount).ThenBy(t => t.Name).ToList()
            : targets.OrderByDescending(t => t.CommentCount).ThenByDescending(t => t.UpvoteCount).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.Name =>
         _sortAscending ? targets.OrderBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.Name).ToList(),
      CommunityTargetResultSortField.ObjectType =>
         _sortAscending
            ? targets.OrderBy(t => t.ObjectType).ThenBy(t => t.Name).ToList()
            : targets.OrderByDescending(t => t.ObjectType).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.Magnitude =>
         _sortAscending ? targets.OrderBy(t => t.MagnitudeV ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MagnitudeV ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.RightAscension =>
         _sortAscending ? targets.OrderBy(t => t.RightAscension).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.RightAscension).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.Declination =>
         _sortAscending ? targets.OrderBy(t => t.Declination).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.Declination).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.FocalLength =>
         _sortAscending ? targets.OrderBy(t => t.MaxFocalLengthMm ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MaxFocalLengthMm ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.PixelSize =>
         _sortAscending ? targets.OrderBy(t => t.MaxPixelSizeMicrons ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MaxPixelSizeMicrons ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.PixelScale =>
         _sortAscending ? targets.OrderBy(t => t.MaxPixelScaleArcsecPerPixel ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MaxPixelScaleArcsecPerPixel ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.FovWidth =>
         _sortAscending ? targets.OrderBy(t => t.MaxFovWidthArcmin ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MaxFovWidthArcmin ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.Aperture =>
         _sortAscending ? targets.OrderBy(t => t.MaxApertureMm ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MaxApertureMm ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      CommunityTargetResultSortField.SkyPA =>
         _sortAscending ? targets.OrderBy(t => t.MaxSkyPADegrees ?? double.MaxValue).ThenBy(t => t.Name).ToList() : targets.OrderByDescending(t => t.MaxSkyPADegrees ?? double.MinValue).ThenBy(t => t.Name).ToList(),
      _ =>
         _sortAscending
            ? targets.OrderBy(t => t.LastCommunityActivityAt ?? t.CreatedAt).ThenBy(t => t.Name).ToList()
            : targets.OrderByDescending(t => t.LastCommunityActivityAt ?? t.CreatedAt).ThenByDescending(t => t.UpvoteCount).ThenBy(t => t.Name).ToList()
   };
}
