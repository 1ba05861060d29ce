/*
 * Orders a list of community targets for display according to two fields of the component: the
 * chosen sort field and the ascending flag. The result is a new list, so the caller's list keeps
 * its order. Ties are mostly broken by name in ascending order. Missing optional numeric values go
 * to the end in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Blazor.UI.RCL.Extensions;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model;
using Shared.Model.DTO;
using Shared.Model.DTO.ATarget;
using Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargets : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Each branch sorts by its primary key first. Ties then break by name ascending, except in
    /// three places: name-descending has no further tiebreak, descending upvotes falls back to
    /// comment count descending, and descending comments falls back to upvote count descending.
    /// Object type and coordinates sort only by their own value before the name. LINQ's ordering is
    /// stable, so targets that still tie keep their input order.
    /// </summary>
    private List<CommunityTargetDto> SortTargets(List<CommunityTargetDto> targets)
    {
        // For nullable measurements, null becomes double.MaxValue when ascending and
        // double.MinValue when descending, which keeps unknowns last either way. For example,
        // magnitudes 5.2, null and 3.1 come out as 3.1, 5.2, null ascending and 5.2, 3.1, null
        // descending. Any sort field without its own branch orders by the last community activity
        // time, or the creation time when that is null. When descending, it also ranks ties by
        // upvote count before name.
        return _sortField switch
        {
            CommunityTargetSortField.Upvotes => _sortAscending
                ? targets.OrderBy(t => t.UpvoteCount).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.UpvoteCount).ThenByDescending(t => t.CommentCount).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.Comments => _sortAscending
                ? targets.OrderBy(t => t.CommentCount).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.CommentCount).ThenByDescending(t => t.UpvoteCount).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.Name => _sortAscending
                ? targets.OrderBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.Name).ToList(),
            CommunityTargetSortField.ObjectType => _sortAscending
                ? targets.OrderBy(t => t.ObjectType).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.ObjectType).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.Magnitude => _sortAscending
                ? targets.OrderBy(t => t.MagnitudeV ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MagnitudeV ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.RightAscension => _sortAscending
                ? targets.OrderBy(t => t.RightAscension).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.RightAscension).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.Declination => _sortAscending
                ? targets.OrderBy(t => t.Declination).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.Declination).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.FocalLength => _sortAscending
                ? targets.OrderBy(t => t.MaxFocalLengthMm ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MaxFocalLengthMm ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.PixelSize => _sortAscending
                ? targets.OrderBy(t => t.MaxPixelSizeMicrons ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MaxPixelSizeMicrons ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.PixelScale => _sortAscending
                ? targets.OrderBy(t => t.MaxPixelScaleArcsecPerPixel ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MaxPixelScaleArcsecPerPixel ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.FovWidth => _sortAscending
                ? targets.OrderBy(t => t.MaxFovWidthArcmin ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MaxFovWidthArcmin ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.Aperture => _sortAscending
                ? targets.OrderBy(t => t.MaxApertureMm ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MaxApertureMm ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            CommunityTargetSortField.SkyPA => _sortAscending
                ? targets.OrderBy(t => t.MaxSkyPADegrees ?? double.MaxValue).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.MaxSkyPADegrees ?? double.MinValue).ThenBy(t => t.Name).ToList(),
            _ => _sortAscending
                ? targets.OrderBy(t => t.LastCommunityActivityAt ?? t.CreatedAt).ThenBy(t => t.Name).ToList()
                : targets.OrderByDescending(t => t.LastCommunityActivityAt ?? t.CreatedAt).ThenByDescending(t => t.UpvoteCount).ThenBy(t => t.Name).ToList()
        };
    }
}
