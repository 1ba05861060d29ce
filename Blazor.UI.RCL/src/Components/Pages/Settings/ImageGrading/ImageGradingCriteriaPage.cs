/*
 * Lists the user's image grading criteria sets in a grid or list view and supports adding,
 * copying, editing and deleting them. A single EditImageGradingCriteriaSet dialog edits
 * currentCriteriaSet. Add fills it with default bands, while Copy and Edit fill it with a clone of
 * the set re-fetched from the API. On save, an Id of Guid.Empty selects create over update, and
 * the list is reloaded afterwards. Delete stores the chosen set and opens a yes/no dialog whose
 * close handler performs the delete and reload. The view mode is read from a user preference at
 * startup and written back when toggled.
 */
using Blazor.Services.Api.Settings;
using Blazor.Services.Api.Settings.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Blazor.UI.RCL.Components.Pages.Settings.General;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Settings;
using Shared.Services.ImageGrading;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;

namespace Blazor.UI.RCL.Components.Pages.Settings.ImageGrading;

/// <summary>
/// Requires an authorized user before the page renders.
/// </summary>
[Authorize]
public class ImageGradingCriteriaPage : ApplicationComponentBase
{
    [Inject]
    private UserPreferenceService UserPreferenceService { get; set; } = null!;

    [Inject]
    private IErrorHandlerService _errorHandler { get; set; } = null!;

    [Inject]
    private IImageGradingCriteriaSetApiService CriteriaSetApiService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture during render, so it is null before the first render. The
    /// Show calls check for that.
    /// </summary>
    private EditImageGradingCriteriaSet editDialog = null!;
    /// <summary>
    /// Shared working set for add, copy, edit and delete. It is passed to the edit dialog as its
    /// CriteriaSet parameter, so whichever handler ran last decides what the dialog edits.
    /// </summary>
    private ImageGradingCriteriaSetDto currentCriteriaSet = new();
    /// <summary>
    /// Replaced as a whole by LoadCriteriaSets and handed to whichever view is rendered.
    /// </summary>
    private List<ImageGradingCriteriaSetDto> _criteriaSets = [];
    private Blazor.UI.RCL.Components.Common.DialogYesNo dialogYesNo = null!;
    /// <summary>
    /// Set by DeleteConfirm before the dialog opens, so the next render passes the question text as
    /// the dialog's Content.
    /// </summary>
    private string yesNoContent = "";
    /// <summary>
    /// Backing field for IsGridView. OnInitializedAsync writes this field directly, so loading the
    /// preference does not write it straight back.
    /// </summary>
    private bool _isGridView;

    /// <summary>
    /// Builds a toolbar with the view switch and Add button, then either the grid or the list view
    /// with identical edit, copy and delete callbacks, followed by the shared edit dialog and
    /// yes/no dialog. The switch is bound to IsGridView, so toggling it runs the property setter
    /// and persists the choice.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "am-settings-shell am-settings-surface");

        __builder.OpenElement(2, "section");
        __builder.AddAttribute(3, "class", "am-card am-card--soft am-settings-toolbar");
        __builder.AddMarkupContent(4, "<div class=\"am-settings-toolbar__heading\"><h2 class=\"am-settings-toolbar__title\">Image Grading Criteria Sets</h2>\n            <p class=\"am-settings-toolbar__subtitle\">Define shared grading bands and metric weighting for automated image scoring.</p></div>\n        ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "am-settings-toolbar__actions");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "am-settings-toolbar__toggle");
        __builder.AddMarkupContent(9, "<span class=\"am-settings-toolbar__toggle-label\">View</span>\n                ");
        __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.General.GridListSwitch>(10);
        __builder.AddComponentParameter(11, "Checked", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsGridView));
        __builder.AddComponentParameter(12, "CheckedChanged", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => IsGridView = __value, IsGridView))));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\n            ");
        __builder.OpenComponent<SfButton>(14);
        __builder.AddComponentParameter(15, "IconCss", (object?)"e-icons e-plus");
        __builder.AddComponentParameter(16, "CssClass", (object?)"am-action-btn am-action-btn--primary");
        __builder.AddComponentParameter(17, "OnClick", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AddCriteriaSet)));
        __builder.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(19, "\n                Add Criteria Set\n            ");
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\n\r\n    ");
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "id", "x-image-grading-list");
        __builder.AddAttribute(23, "class", "mt-3");
        // Only one of the two views exists in the tree at a time. Toggling removes one component
        // and creates the other with the same list.
        if (IsGridView)
        {
            __builder.OpenComponent<ImageGradingCriteriaGridView>(24);
            __builder.AddComponentParameter(25, "CriteriaSets", (object)_criteriaSets);
            __builder.AddComponentParameter(26, "OnEdit", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, EditCriteriaSet)));
            __builder.AddComponentParameter(27, "OnCopy", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, CopyCriteriaSet)));
            __builder.AddComponentParameter(28, "OnDelete", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, DeleteConfirm)));
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<ImageGradingCriteriaListView>(29);
            __builder.AddComponentParameter(30, "CriteriaSets", (object)_criteriaSets);
            __builder.AddComponentParameter(31, "OnEdit", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, EditCriteriaSet)));
            __builder.AddComponentParameter(32, "OnCopy", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, CopyCriteriaSet)));
            __builder.AddComponentParameter(33, "OnDelete", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, DeleteConfirm)));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(34, "\r\n\r\n");
        // The edit dialog is always in the tree, so Show can be called on it at any time after the
        // first render.
        __builder.OpenComponent<EditImageGradingCriteriaSet>(35);
        __builder.AddComponentParameter(36, "CriteriaSet", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ImageGradingCriteriaSetDto>(currentCriteriaSet));
        __builder.AddComponentParameter(37, "OnSave", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ImageGradingCriteriaSetDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ImageGradingCriteriaSetDto>(this, SaveCriteriaSet)));
        __builder.AddComponentReferenceCapture(38, __value => editDialog = (EditImageGradingCriteriaSet)__value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(39, "\r\n\r\n");
        // The Target selector must match the id given to the list container above. Renaming one
        // without the other detaches the dialog from that element.
        __builder.OpenComponent<Blazor.UI.RCL.Components.Common.DialogYesNo>(40);
        __builder.AddComponentParameter(41, "Target", (object?)"#x-image-grading-list");
        __builder.AddComponentParameter(42, "Content", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(yesNoContent));
        __builder.AddComponentParameter(43, "OnClose", (object?)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, OnYesNoDialogClose)));
        __builder.AddComponentReferenceCapture(44, __value => dialogYesNo = (Blazor.UI.RCL.Components.Common.DialogYesNo)__value);
        __builder.CloseComponent();
    }

    /// <summary>Gets or sets a value indicating whether grid view is active. Persists as a user preference on change.</summary>
    private bool IsGridView
    {
        get => _isGridView;
        set
        {
            // Assigning the current value returns early, so re-binding the same value does not
            // write the preference again.
            if (_isGridView == value)
            {
                return;
            }

            _isGridView = value;
            // The returned task is not awaited, so the setter returns at once without waiting for
            // the preference to be stored.
            UserPreferenceService.SetPreferenceAsync("ImageGradingIsGridView", value, true);
        }
    }

    /// <summary>
    /// Re-fetches the set and falls back to the passed row if the API returns null. It clones the
    /// result so dialog edits do not touch the listed object, and clears the Id so that saving
    /// creates a new set. A set named "Night" is offered as "Copy of Night".
    /// </summary>
    private async Task CopyCriteriaSet(ImageGradingCriteriaSetDto criteriaSet)
    {
        try
        {
            var freshCriteriaSet = await CriteriaSetApiService.GetByIdAsync(criteriaSet.Id) ?? criteriaSet;
            currentCriteriaSet = Clone(freshCriteriaSet);
            // With Guid.Empty, SaveCriteriaSet takes the CreateAsync path rather than overwriting
            // the source set.
            currentCriteriaSet.Id = Guid.Empty;
            currentCriteriaSet.Name = $"Copy of {freshCriteriaSet.Name}";

            if (editDialog != null)
            {
                await editDialog.Show();
            }
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync("Error copying image grading criteria set", string.Empty, ex, true, false);
        }
    }

    /// <summary>
    /// The base class initializes first. The view preference is read next and defaults to grid view
    /// when none is stored. The sets are loaded last.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        _isGridView = await UserPreferenceService.GetPreferenceAsync<bool>("ImageGradingIsGridView", true);
        await LoadCriteriaSets();
    }

    /// <summary>
    /// Replaces the list with the API result and requests a render. If the call throws, the
    /// previous list stays and the error goes to the error handler.
    /// </summary>
    private async Task LoadCriteriaSets()
    {
        try
        {
            _criteriaSets = (await CriteriaSetApiService.GetAllAsync(false)).ToList();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync("Error loading image grading criteria sets", string.Empty, ex, true, false);
        }
    }

    /// <summary>
    /// Starts a new, unsaved set with descending band minimums of 90, 80, 70 and 60 for grades A to
    /// D. Its auto-score profile is the serialized default profile. The empty Id makes the eventual
    /// save a create. This method has no try block, unlike the other handlers.
    /// </summary>
    private async Task AddCriteriaSet()
    {
        currentCriteriaSet = new ImageGradingCriteriaSetDto
        {
            Id = Guid.Empty,
            Name = "New Criteria Set",
            MinScoreForA = 90,
            MinScoreForB = 80,
            MinScoreForC = 70,
            MinScoreForD = 60,
            AutoScoreProfileJson = AstroManagerImageGrading.SerializeProfile(new AstroImageAutoScoreProfile(), true)
        };

        if (editDialog != null)
        {
            await editDialog.Show();
        }
    }

    /// <summary>
    /// Prefers the server copy over the possibly stale row passed from the view. Either way it
    /// works on a clone, so edits made in the dialog do not reach the listed object unless a save
    /// and reload happen.
    /// </summary>
    private async Task EditCriteriaSet(ImageGradingCriteriaSetDto criteriaSet)
    {
        try
        {
            var freshCriteriaSet = await CriteriaSetApiService.GetByIdAsync(criteriaSet.Id);
            currentCriteriaSet = freshCriteriaSet != null
                ? Clone(freshCriteriaSet)
                : Clone(criteriaSet);

            if (editDialog != null)
            {
                await editDialog.Show();
            }
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync("Error loading image grading criteria set", string.Empty, ex, true, false);
        }
    }

    /// <summary>
    /// Picks create or update by the Id, then reloads the list so the views show the stored state.
    /// If either call throws, the list is not reloaded and the error handler reports it.
    /// </summary>
    private async Task SaveCriteriaSet(ImageGradingCriteriaSetDto criteriaSet)
    {
        try
        {
            if (criteriaSet.Id == Guid.Empty)
            {
                await CriteriaSetApiService.CreateAsync(criteriaSet);
            }
            else
            {
                await CriteriaSetApiService.UpdateAsync(criteriaSet);
            }

            await LoadCriteriaSets();
        }
        catch (Exception ex)
        {
            await _errorHandler.HandleErrorAsync("Error saving image grading criteria set", string.Empty, ex, true, false);
        }
    }

    /// <summary>
    /// Stores the row object itself, not a clone, for OnYesNoDialogClose to read. It then opens the
    /// confirmation dialog, which does nothing if the reference has not been captured yet.
    /// </summary>
    private void DeleteConfirm(ImageGradingCriteriaSetDto criteriaSet)
    {
        currentCriteriaSet = criteriaSet;
        yesNoContent = "Delete this criteria set?";
        dialogYesNo?.Show();
    }

    /// <summary>
    /// Deletes only when the user answered yes and the stored set has a real Id, then reloads the
    /// list. A "no" answer leaves everything unchanged.
    /// </summary>
    private async Task OnYesNoDialogClose(bool result)
    {
        if (result && currentCriteriaSet.Id != Guid.Empty)
        {
            try
            {
                await CriteriaSetApiService.DeleteAsync(currentCriteriaSet.Id);
                await LoadCriteriaSets();
            }
            catch (Exception ex)
            {
                await _errorHandler.HandleErrorAsync("Error deleting image grading criteria set", string.Empty, ex, true, false);
            }
        }
    }

    /// <summary>
    /// Makes a property-by-property copy so dialog edits stay off the original. Any property added
    /// to the DTO must also be added here, or it gets its default value in copies and edits.
    /// </summary>
    private static ImageGradingCriteriaSetDto Clone(ImageGradingCriteriaSetDto source)
    {
        return new ImageGradingCriteriaSetDto
        {
            Id = source.Id,
            UserId = source.UserId,
            Name = source.Name,
            Description = source.Description,
            IsDefault = source.IsDefault,
            IsActive = source.IsActive,
            MinScoreForA = source.MinScoreForA,
            MinScoreForB = source.MinScoreForB,
            MinScoreForC = source.MinScoreForC,
            MinScoreForD = source.MinScoreForD,
            AutoScoreProfileJson = source.AutoScoreProfileJson,
            CreatedAt = source.CreatedAt,
            UpdatedAt = source.UpdatedAt
        };
    }
}
