/*
 * Declares the sort fields for the scheduled-target list and a per-equipment cache for loading the
 * selected equipment's scheduler target templates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class SchedulerTargetsSection : ApplicationComponentBase, IDisposable
{
    private enum ScheduledTargetSortField
    {
        None,
        Priority,
        Name,
        Status,
        CreatedDate
    }

    /// <summary>
    /// Returns null when no equipment is selected. Otherwise it returns the cached list for that
    /// equipment id unless forceReload is set. A fresh fetch overwrites the cache entry, and a null
    /// service result is stored as an empty list.
    /// </summary>
    private async Task<List<SchedulerTargetTemplateDto>?> LoadSchedulerTargetTemplates(bool forceReload = false)
    {
        if (SelectedEquipment?.Id == null)
            return null;

        var equipmentId = SelectedEquipment.Id;
        if (!forceReload && _schedulerTargetTemplatesCache.TryGetValue(equipmentId, out var cachedTemplates))
            return cachedTemplates;

        var templates = await SchedulerTargetTemplateService.GetTemplatesAsync(equipmentId) ?? new List<SchedulerTargetTemplateDto>();
        _schedulerTargetTemplatesCache[equipmentId] = templates;
        return templates;
    }
}
