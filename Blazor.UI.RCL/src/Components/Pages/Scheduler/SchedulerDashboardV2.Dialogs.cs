/*
 * Declares every dialog of the remote-control layout in one render fragment drawn with the page.
 * Each dialog's callback leads back to a page handler: creation, template changes, edits and goal
 * updates end in RefreshTargets or HandleTargetUpdated, so the target list reflects the change.
 * Delete confirmation, image assignment and filter-mapping saves go to their own handlers. Dialogs
 * that are opened through a method are captured into fields as they render, so those fields stay
 * null until this fragment has rendered once.
 */
using Blazor.UI.RCL.Components.Client.Equipment;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Components.Scheduler;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Pages.Scheduler;

public partial class SchedulerDashboardV2
{
    /// <summary>
    /// The dialogs the handlers of the control layout open: the target dialogs of the targets
    /// section, the delete confirmation, the imaging-goal and AstroBin dialogs and the filter
    /// mapping of the session status. Those opened through a captured reference are captured here;
    /// the others follow their visibility field both ways. A callback V2 has no handler for is
    /// left unset.
    /// </summary>
    private RenderFragment RenderRemoteControlDialogs() => builder =>
    {
        builder.OpenComponent<CreateScheduledTargetDialog>(0);
        // new Func<Task> selects the parameterless RefreshTargets. The created target the dialog
        // passes is discarded and the whole list reloads.
        builder.AddComponentParameter(1, "OnTargetCreated", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Func<Task>(RefreshTargets)));
        builder.AddComponentReferenceCapture(2, value => _createTargetDialog = (CreateScheduledTargetDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<ManageTemplatesDialog>(3);
        builder.AddComponentParameter(4, "EquipmentId", _selectedEquipment?.Id);
        builder.AddComponentParameter(5, "ObservatoryId", _selectedObservatory?.Id);
        // LoadTargetsAsync reloads the scheduler target templates together with the targets.
        builder.AddComponentParameter(6, "OnTemplatesChanged", EventCallback.Factory.Create(this, new Func<Task>(RefreshTargets)));
        builder.AddComponentParameter(7, "IsVisible", _showManageTemplatesDialog);
        // The two-way pair keeps _showManageTemplatesDialog in step when the dialog closes itself.
        builder.AddComponentParameter(8, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showManageTemplatesDialog = value));
        builder.CloseComponent();

        builder.OpenComponent<DialogYesNo>(9);
        builder.AddComponentParameter(10, "Target", "body");
        builder.AddComponentParameter(11, "Content", _deleteConfirmMessage);
        // OnClose delivers the yes/no answer to HandleDeleteConfirm, which deletes only on yes.
        builder.AddComponentParameter(41, "OnClose", EventCallback.Factory.Create<bool>(this, HandleDeleteConfirm));
        builder.AddComponentReferenceCapture(12, value => _deleteConfirmDialog = (DialogYesNo)value);
        builder.CloseComponent();

        builder.OpenComponent<EditScheduledTargetDialog>(13);
        builder.AddComponentParameter(14, "Target", _editTargetDialogTarget);
        builder.AddComponentParameter(15, "OnTargetUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleTargetUpdated)));
        builder.AddComponentParameter(16, "IsVisible", _editTargetDialogVisible);
        builder.AddComponentParameter(17, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _editTargetDialogVisible = value));
        builder.CloseComponent();

        builder.OpenComponent<ViewSessionsDialog>(18);
        // With no target chosen, the dialog receives Guid.Empty and an empty name.
        // HandleViewSessions opens it only after finding a target.
        builder.AddComponentParameter(19, "TargetId", _targetToViewSessions?.Id ?? Guid.Empty);
        builder.AddComponentParameter(20, "TargetName", _targetToViewSessions?.Name ?? "");
        builder.AddComponentParameter(21, "IsVisible", _showViewSessionsDialog);
        builder.AddComponentParameter(22, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showViewSessionsDialog = value));
        builder.CloseComponent();

        // The target is read once into a local, so every parameter below describes the same
        // target.
        var target = _targetToViewCapturedImages;
        builder.OpenComponent<CapturedImagesDialog>(23);
        builder.AddComponentParameter(24, "TargetId", target?.Id ?? Guid.Empty);
        builder.AddComponentParameter(25, "TargetName", target?.Name ?? "");
        builder.AddComponentParameter(26, "ImagingGoals", target?.ImagingGoals);
        builder.AddComponentParameter(27, "Panels", target?.Panels);
        builder.AddComponentParameter(28, "IsMosaic", target?.IsMosaic ?? false);
        // The initial summary comes from the cache that LoadTargetsAsync builds, keyed by target
        // id.
        builder.AddComponentParameter(29, "InitialSummary", target is not null ? _capturedImagesSummaries.GetValueOrDefault(target.Id) : null);
        builder.AddComponentParameter(30, "InitialPanelNumber", _initialPanelNumberForCapturedImages);
        builder.AddComponentParameter(31, "ObservatoryTimezone", _selectedObservatory?.Timezone);
        builder.AddComponentParameter(32, "IsVisible", _showCapturedImagesDialog);
        builder.AddComponentParameter(33, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showCapturedImagesDialog = value));
        builder.CloseComponent();

        builder.OpenComponent<EditImagingGoalsDialog>(34);
        // Goal edits return the updated target, which replaces its list entry in place without a
        // reload.
        builder.AddComponentParameter(35, "OnGoalsUpdated", EventCallback.Factory.Create<ScheduledTargetDto>(this, new Action<ScheduledTargetDto>(HandleTargetUpdated)));
        builder.AddComponentReferenceCapture(36, value => _editImagingGoalsDialog = (EditImagingGoalsDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<AssignAstroBinImageDialog>(37);
        builder.AddComponentParameter(42, "OnAssign", EventCallback.Factory.Create<string>(this, HandleAstroBinImageAssigned));
        builder.AddComponentReferenceCapture(38, value => _astroBinDialog = (AssignAstroBinImageDialog)value);
        builder.CloseComponent();

        builder.OpenComponent<FilterMappingDialog>(39);
        builder.AddComponentParameter(43, "OnSaved", EventCallback.Factory.Create<Guid>(this, HandleFilterMappingsSaved));
        builder.AddComponentReferenceCapture(40, value => _filterMappingDialog = (FilterMappingDialog)value);
        builder.CloseComponent();
    };
}
