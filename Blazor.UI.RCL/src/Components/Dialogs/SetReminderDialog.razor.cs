/*
 * Shows a modal dialog, built in code, for creating or editing a date reminder on a target. The
 * caller opens it with Show, which loads the target and any existing reminder into private state
 * and makes it visible, and every render rebuilds the form from that state. The chosen reminder
 * type decides how the date is filled: today, the next opposition from the astronomy service, or
 * the first day in the coming year whose computed imaging time meets a minimum. Save builds a
 * reminder DTO and hands it to OnSave, and Delete passes the existing reminder's Id to OnDelete.
 * Calculation failures go into an error banner instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using Shared.Model.Enums;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Dialogs;

public class SetReminderDialog : ApplicationComponentBase
{
    private SfDialog? Dialog;

    /// <summary>
    /// Bound two-way to the dialog's Visible parameter: Show sets it true, Cancel, Save and Delete
    /// set it false, and VisibleChanged writes back any change the dialog makes itself.
    /// </summary>
    private bool IsVisible { get; set; }

    /// <summary>
    /// True while either date calculation runs. It disables the Calculate button and swaps its
    /// label so a second search cannot start on top of the first.
    /// </summary>
    private bool IsCalculating { get; set; }

    /// <summary>
    /// Null until Show is first called. While it is null Save stays disabled and both calculations
    /// return without doing anything.
    /// </summary>
    private TargetSearchResult? CurrentTarget { get; set; }

    /// <summary>
    /// A non-null value puts the dialog in edit mode: the header reads EditReminder, the Delete
    /// button appears, and Save reuses this reminder's Id.
    /// </summary>
    private TargetReminderDto? ExistingReminder { get; set; }

    /// <summary>
    /// An empty or null value hides the error banner. Show and the start of each calculation reset
    /// it to empty.
    /// </summary>
    private string? ErrorMessage { get; set; } = "";

    /// <summary>
    /// Null keeps Save disabled. It is written by Show, the date picker, a change of reminder type
    /// and both calculations.
    /// </summary>
    private DateTime? TargetDate { get; set; }

    /// <summary>
    /// Show resets this only when opening a new reminder. In edit mode it keeps whatever type was
    /// selected the last time the dialog was used.
    /// </summary>
    private ReminderType SelectedReminderType { get; set; } = ReminderType.CustomDate;

    /// <summary>
    /// Limited to 1–12 in half-hour steps by the numeric box, and turned into whole minutes before
    /// the search.
    /// </summary>
    private double MinObservableHours { get; set; } = 4;

    private string? CustomMessage { get; set; }

    /// <summary>
    /// Show refills this from the session's selected observatory every time the dialog opens,
    /// including in edit mode.
    /// </summary>
    private Guid? SelectedObservatoryId { get; set; }

    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    [Inject]
    private Shared.Services.Astronomy.IImagingPossibilitiesService ImagingPossibilitiesService { get; set; } = null!;

    [Inject]
    private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;

    [Inject]
    private Shared.Services.Astronomy.Interfaces.IAstronomyService AstronomyService { get; set; } = null!;


    [Parameter]
    public EventCallback<TargetReminderDto> OnSave { get; set; }

    [Parameter]
    public EventCallback<Guid> OnDelete { get; set; }

    /// <summary>
    /// A new list is built on each read, so every render passes a fresh DataSource. Value is the
    /// bound enum and Text is the shown label.
    /// </summary>
    private List<ReminderTypeOption> ReminderTypeOptions => new()
    {
        new ReminderTypeOption { Value = ReminderType.CustomDate, Text = "Custom Date" },
        new ReminderTypeOption { Value = ReminderType.OppositionDate, Text = "Opposition Date" },
        new ReminderTypeOption { Value = ReminderType.ObservableDuration, Text = "Observable Duration" }
    };

    /// <summary>
    /// The property names Value and Text must match the strings given to DropDownListFieldSettings
    /// in BuildContent. Renaming either one breaks the dropdown mapping.
    /// </summary>
    private class ReminderTypeOption
    {
        public ReminderType Value { get; set; }
        public string Text { get; set; } = "";
    }

    /// <summary>
    /// Projects the session's observatories into Id/Name rows. If the session has no observatory
    /// list, this is an empty list.
    /// </summary>
    private List<ObservatoryOption> ObservatoryOptions => SessionData.Observatories?.Select(o => new ObservatoryOption 
    { 
        Id = o.Id, 
        Name = o.Name 
    }).ToList() ?? new List<ObservatoryOption>();

    /// <summary>
    /// Id and Name must match the field-setting strings used for the observatory dropdown.
    /// </summary>
    private class ObservatoryOption
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Writes the render tree by hand. Each sequence number is a fixed constant per call site,
    /// which the diff uses to match frames between renders. Numbers inside the nested ChildContent
    /// lambda continue the outer count, while header, content and footer are separate fragments
    /// that each start again at zero.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Target", "body");
        builder.AddComponentParameter(2, "Width", "640px");
        builder.AddComponentParameter(3, "Height", "82vh");
        builder.AddComponentParameter(4, "IsModal", true);
        builder.AddComponentParameter(5, "ShowCloseIcon", false);
        builder.AddComponentParameter(6, "CssClass", "x-form-dialog am-dialog am-settings-dialog set-reminder-dialog");
        builder.AddComponentParameter(7, "Visible", IsVisible);
        builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => IsVisible = value));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(dialogBuilder =>
        {
            dialogBuilder.OpenComponent<DialogTemplates>(10);
            dialogBuilder.AddComponentParameter(11, "Header", (RenderFragment)BuildHeader);
            dialogBuilder.AddComponentParameter(12, "Content", (RenderFragment)BuildContent);
            dialogBuilder.AddComponentParameter(13, "FooterTemplate", (RenderFragment)BuildFooter);
            dialogBuilder.CloseComponent();
        }));
        // Stores the SfDialog instance in Dialog once the component is rendered.
        builder.AddComponentReferenceCapture(14, reference => Dialog = (SfDialog)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// The title depends on edit mode, and the Close button routes to the same Cancel handler as
    /// the footer.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "am-settings-dialog__header flex items-center justify-between gap-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0");
        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "am-dialog-title am-settings-dialog__title mb-0");
        builder.AddContent(6, ExistingReminder is not null ? localizer["EditReminder"].Value : localizer["SetReminder"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(11, "Close");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds three blocks: the type selector, a calculation block rendered only for
    /// ObservableDuration, and the date and message fields. An error banner follows them when there
    /// is an error.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-1 x-dialog-form am-dialog-form");

        // Reminder type
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "x-form-section");
        builder.OpenElement(4, "h6");
        builder.AddAttribute(5, "class", "x-form-section-title");
        builder.OpenElement(6, "span");
        builder.AddContent(7, localizer["ReminderType"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "form-row");
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "am-dialog-label");
        builder.AddContent(12, localizer["ReminderType"].Value);
        builder.CloseElement();
        builder.OpenComponent<SfDropDownList<ReminderType, ReminderTypeOption>>(13);
        builder.AddComponentParameter(14, "DataSource", ReminderTypeOptions);
        builder.AddComponentParameter(15, "Placeholder", localizer["SelectReminderType"].Value);
        builder.AddComponentParameter(16, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
        builder.AddComponentParameter(17, "Value", SelectedReminderType);
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<ReminderType>(this, value => SelectedReminderType = value));
        // Blazor input components use ValueExpression to identify the bound field. It accompanies
        // each Value/ValueChanged pair here.
        builder.AddComponentParameter(19, "ValueExpression", (Expression<Func<ReminderType>>)(() => SelectedReminderType));
        builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(dropDownBuilder =>
        {
            dropDownBuilder.OpenComponent<DropDownListFieldSettings>(21);
            dropDownBuilder.AddComponentParameter(22, "Value", "Value");
            dropDownBuilder.AddComponentParameter(23, "Text", "Text");
            dropDownBuilder.CloseComponent();
            // ValueChanged at sequence 18 already stores the new type. This events component also
            // runs OnReminderTypeChanged, which refills TargetDate for that type.
            dropDownBuilder.OpenComponent<DropDownListEvents<ReminderType, ReminderTypeOption>>(24);
            dropDownBuilder.AddComponentParameter(25, "ValueChange",
                EventCallback.Factory.Create<ChangeEventArgs<ReminderType, ReminderTypeOption>>(this, OnReminderTypeChanged));
            dropDownBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Observable duration calculation
        if (SelectedReminderType == ReminderType.ObservableDuration)
        {
            // Sequence numbers 26–70 exist only when this branch runs, so switching type makes the
            // diff insert or remove this whole block.
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "x-form-section");
            builder.OpenElement(28, "h6");
            builder.AddAttribute(29, "class", "x-form-section-title");
            builder.OpenElement(30, "span");
            builder.AddContent(31, localizer["CalculateDate"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "form-row-inline");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "form-field");
            builder.OpenElement(36, "label");
            builder.AddAttribute(37, "class", "am-dialog-label");
            builder.AddContent(38, localizer["MinimumObservableHours"].Value);
            builder.CloseElement();
            builder.OpenComponent<SfNumericTextBox<double>>(39);
            // With Min 1, Max 12 and Step 0.5, a value of 4.5 becomes 270 minutes in
            // CalculateObservableDate.
            builder.AddComponentParameter(40, "Min", 1d);
            builder.AddComponentParameter(41, "Max", 12d);
            builder.AddComponentParameter(42, "Step", 0.5);
            builder.AddComponentParameter(43, "Format", "F1");
            builder.AddComponentParameter(44, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
            builder.AddComponentParameter(45, "Value", MinObservableHours);
            builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<double>(this, value => MinObservableHours = value));
            builder.AddComponentParameter(47, "ValueExpression", (Expression<Func<double>>)(() => MinObservableHours));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "form-field");
            builder.OpenElement(50, "label");
            builder.AddAttribute(51, "class", "am-dialog-label");
            builder.AddContent(52, localizer["Observatory"].Value);
            builder.CloseElement();
            builder.OpenComponent<SfDropDownList<Guid?, ObservatoryOption>>(53);
            builder.AddComponentParameter(54, "DataSource", ObservatoryOptions);
            builder.AddComponentParameter(55, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
            builder.AddComponentParameter(56, "Value", SelectedObservatoryId);
            builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => SelectedObservatoryId = value));
            builder.AddComponentParameter(58, "ValueExpression", (Expression<Func<Guid?>>)(() => SelectedObservatoryId));
            builder.AddComponentParameter(59, "ChildContent", (RenderFragment)(dropDownBuilder =>
            {
                dropDownBuilder.OpenComponent<DropDownListFieldSettings>(60);
                dropDownBuilder.AddComponentParameter(61, "Value", "Id");
                dropDownBuilder.AddComponentParameter(62, "Text", "Name");
                dropDownBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "form-row mb-0");
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "type", "button");
            builder.AddAttribute(67, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CalculateObservableDate));
            // Disabled during any calculation, including an opposition lookup, so searches cannot
            // overlap.
            builder.AddAttribute(69, "disabled", IsCalculating);
            builder.AddContent(70, IsCalculating ? localizer["Calculating"].Value : localizer["CalculateDate"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Reminder date and message
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "x-form-section");
        builder.OpenElement(73, "h6");
        builder.AddAttribute(74, "class", "x-form-section-title");
        builder.OpenElement(75, "span");
        builder.AddContent(76, localizer["ReminderDate"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "form-row");
        builder.OpenElement(79, "label");
        builder.AddAttribute(80, "class", "am-dialog-label");
        builder.AddContent(81, localizer["ReminderDate"].Value);
        builder.CloseElement();
        builder.OpenComponent<SfDatePicker<DateTime?>>(82);
        // The picker's minimum is today's local date.
        builder.AddComponentParameter(83, "Min", DateTime.Today);
        builder.AddComponentParameter(84, "Format", "yyyy-MM-dd");
        builder.AddComponentParameter(85, "CssClass", "am-select-control am-select-control--compact am-select-control--dialog");
        builder.AddComponentParameter(86, "Value", TargetDate);
        builder.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => TargetDate = value));
        builder.AddComponentParameter(88, "ValueExpression", (Expression<Func<DateTime?>>)(() => TargetDate));
        builder.CloseComponent();
        builder.OpenElement(89, "p");
        builder.AddAttribute(90, "class", "mt-2 text-xs text-slate-500 dark:text-slate-400");
        builder.AddContent(91, localizer["YouCanManuallyAdjustDate"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "form-row mb-0");
        builder.OpenElement(94, "label");
        builder.AddAttribute(95, "class", "am-dialog-label");
        builder.AddContent(96, localizer["CustomMessage"].Value);
        builder.AddContent(97, " (");
        builder.AddContent(98, localizer["Optional"].Value);
        builder.AddContent(99, ")");
        builder.CloseElement();
        builder.OpenComponent<SfTextArea>(100);
        builder.AddComponentParameter(101, "Placeholder", localizer["CustomMessage"].Value);
        builder.AddComponentParameter(102, "FloatLabelType", FloatLabelType.Never);
        builder.AddComponentParameter(103, "ResizeMode", Resize.Vertical);
        builder.AddComponentParameter(104, "Rows", "4");
        builder.AddComponentParameter(105, "CssClass", "w-full");
        builder.AddComponentParameter(106, "Value", CustomMessage);
        builder.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomMessage = value));
        builder.AddComponentParameter(108, "ValueExpression", (Expression<Func<string?>>)(() => CustomMessage));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The banner renders only when ErrorMessage has text, so clearing it to "" removes the
        // banner on the next render.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "rounded-2xl border border-rose-200 bg-rose-50 p-4 text-rose-700 dark:border-rose-900/60 dark:bg-rose-950/20 dark:text-rose-300");
            builder.AddContent(111, ErrorMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Delete renders only in edit mode. Save is disabled without a date or a target, and
    /// SaveReminder repeats that same check.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex w-full items-center justify-between gap-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0");
        if (ExistingReminder is not null)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "am-action-btn am-action-btn--danger rounded-xl px-4 py-2 text-sm font-medium");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteReminder));
            builder.AddContent(8, localizer["Delete"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "flex items-center justify-end gap-2");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "am-btn-secondary rounded-xl px-4 py-2 text-sm font-medium");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(15, localizer["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "am-primary-btn rounded-xl px-4 py-2 text-sm font-medium");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveReminder));
        builder.AddAttribute(20, "disabled", !TargetDate.HasValue || CurrentTarget is null);
        builder.AddContent(21, localizer["Save"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Public entry point the parent calls to open the dialog. Editing copies the stored date and
    /// message. A new reminder starts from today with no message and the CustomDate type.
    /// StateHasChanged is called because this runs from the parent, outside this component's own
    /// event handlers.
    /// </summary>
    public void Show(TargetSearchResult target, TargetReminderDto? existingReminder = null)
    {
        CurrentTarget = target;
        ExistingReminder = existingReminder;
        
        if(existingReminder is not null)
        {
            TargetDate = existingReminder.TargetDate;
            CustomMessage = existingReminder.CustomMessage;
        }
        else
        {
            TargetDate = DateTime.Today;
            CustomMessage = null;
            SelectedReminderType = ReminderType.CustomDate;
        }

        // Null when the session has no selected observatory, which leaves the observatory dropdown
        // empty.
        SelectedObservatoryId = SessionData.SelectedObservatory?.Id;
        
        ErrorMessage = "";
        IsVisible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Clears the date first. OppositionDate then computes it and CustomDate sets today, while
    /// ObservableDuration leaves it null, so Save stays disabled until Calculate succeeds or the
    /// user picks a date.
    /// </summary>
    private async Task OnReminderTypeChanged(Syncfusion.Blazor.DropDowns.ChangeEventArgs<ReminderType, ReminderTypeOption> args)
    {
        TargetDate = null;
        if(args.Value == ReminderType.OppositionDate)
        {
            await CalculateOppositionDate();
        }
        else if(args.Value == ReminderType.CustomDate)
        {
            TargetDate = DateTime.Today;
        }
    }

    /// <summary>
    /// Sets the busy flag and renders before awaiting so the label changes while the service works.
    /// The finally block clears the flag and renders again whether the call succeeded or failed.
    /// </summary>
    private async Task CalculateOppositionDate()
    {
        if(CurrentTarget is null)
        {
            return;
        }

        IsCalculating = true;
        ErrorMessage = "";
        StateHasChanged();

        try
        {
            // The local current time is the reference point for the "next" opposition.
            var compareDate = DateTime.Now;
            TargetDate = await AstronomyService.CalculateNextOppositionDateAsync(
                CurrentTarget.RightAscension, 
                CurrentTarget.Declination,
                compareDate);
        }
        catch(Exception exc)
        {
            // On failure TargetDate keeps the null set by OnReminderTypeChanged, so Save stays
            // disabled.
            ErrorMessage = "Error calculating opposition date: " + exc.Message;
        }
        finally
        {
            IsCalculating = false;
            StateHasChanged();
        }
    }

    // Search range constants for observable duration calculations
    private const int ObservableReminderSearchMaxDays = 365;
    /// <summary>
    /// With 365 and 30 the windows cover day offsets 0–29, 30–59 and so on up to 330–359, then
    /// 360–365 clamped. That makes 13 service calls covering 366 days.
    /// </summary>
    private const int ObservableReminderSearchChunkDays = 30;

    /// <summary>
    /// Checks that a target and an observatory are present, resolves the observatory, then builds
    /// the inputs for the search. A found date fills TargetDate. No match clears TargetDate and
    /// shows the NoSuitableDateFound text. An exception keeps the previous date and shows the
    /// message.
    /// </summary>
    private async Task CalculateObservableDate()
    {
        if (CurrentTarget is null || !SelectedObservatoryId.HasValue)
        {
            // The same message appears when the target is missing, not only the observatory. No
            // explicit render is needed because Blazor renders after an EventCallback handler
            // finishes.
            ErrorMessage = localizer["PleaseSelectObservatory"];
            return;
        }

        IsCalculating = true;
        ErrorMessage = "";
        StateHasChanged();

        try
        {
            // Resolves the full observatory from the session by Id. The selected Id may not be in
            // the current list, which the next check handles.
            var observatory = SessionData.Observatories?.FirstOrDefault(o => o.Id == SelectedObservatoryId.Value);
            if (observatory is null)
            {
                ErrorMessage = localizer["ObservatoryNotFound"];
                return;
            }

            // The cast truncates toward zero, so 4 hours gives 240 minutes and 1.5 hours gives 90.
            var minDurationMinutes = (int)(MinObservableHours * 60);

            // Create Dso object from Target
            var dso = new Shared.Model.DTO.DSO.DeepSkyObjectDto
            {
                Id = Guid.Empty,
                Identifier = CurrentTarget.Name,
                RightAscension = CurrentTarget.RightAscension,
                Declination = CurrentTarget.Declination
            };

            // Narrows the session's filter-to-profile map to the filters relevant to this target.
            var filterAssignments = GetFilterAssignmentsForTarget(CurrentTarget.RelevantFilters);
            // A missing profile list becomes an empty list so the service always gets a non-null
            // list.
            var moonAvoidanceProfiles = SessionData.AvailableMoonAvoidanceProfiles ?? new();

            var foundDate = await FindNextObservableDateAsync(
                dso, observatory, filterAssignments, moonAvoidanceProfiles, minDurationMinutes);

            if (foundDate.HasValue)
            {
                // Only the calendar date is kept, dropping any time part.
                TargetDate = foundDate.Value.Date;
                ErrorMessage = "";
            }
            else
            {
                // MinObservableHours is passed as a format argument to the localized text.
                ErrorMessage = localizer["NoSuitableDateFound", MinObservableHours];
                TargetDate = null;
            }
        }
        catch (Exception exc)
        {
            ErrorMessage = $"{localizer["ErrorCalculatingDate"]}: {exc.Message}";
        }
        finally
        {
            IsCalculating = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the earliest date whose TotalImagingMinutes reaches the minimum, or null if none is
    /// found within ObservableReminderSearchMaxDays. Windows are evaluated in order and the loop
    /// returns on the first window with a match, so later windows are never computed when an early
    /// date qualifies.
    /// </summary>
    private async Task<DateTime?> FindNextObservableDateAsync(
        Shared.Model.DTO.DSO.DeepSkyObjectDto dso,
        Shared.Model.DTO.Settings.ObservatoryDto observatory,
        Dictionary<Shared.Model.DTO.Settings.ECameraFilter, Shared.Model.DTO.Settings.UserFilterMoonAvoidanceProfileDto> filterAssignments,
        List<Shared.Model.DTO.Settings.MoonAvoidanceProfileDto> moonAvoidanceProfiles,
        int minDurationMinutes)
    {
        var searchStart = DateTime.Today;
        var maxSearchEnd = searchStart.AddDays(ObservableReminderSearchMaxDays);

        // Search in chunks of up to 30 days to avoid thread freezing
        var windowStart = searchStart;
        while (windowStart <= maxSearchEnd)
        {
            // The end date is inclusive, so subtracting one gives each window 30 dates: offsets 0
            // to 29 for the first.
            var windowEnd = windowStart.AddDays(ObservableReminderSearchChunkDays - 1);
            if (windowEnd > maxSearchEnd)
            {
                windowEnd = maxSearchEnd;
            }

            var possibilities = await ImagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                dso, observatory, windowStart, windowEnd, filterAssignments, moonAvoidanceProfiles);

            // The results are sorted by date so the earliest qualifying day wins whatever order
            // the service returns. The comparison is >=, so exactly 240 minutes meets a 4-hour
            // minimum.
            var foundDate = possibilities
                .Where(p => p.TotalImagingMinutes >= minDurationMinutes)
                .OrderBy(p => p.Date)
                .Select(p => (DateTime?)p.Date)
                .FirstOrDefault();

            if (foundDate.HasValue)
            {
                return foundDate;
            }

            // Yield to UI thread between chunks
            await Task.Yield();

            // Moving forward by the full chunk length starts the next window on the day after the
            // previous windowEnd, so no day is skipped or repeated.
            windowStart = windowStart.AddDays(ObservableReminderSearchChunkDays);
        }

        return null;
    }

    /// <summary>
    /// Only hides the dialog. The entered values stay until the next Show overwrites them.
    /// </summary>
    private void Cancel()
    {
        IsVisible = false;
    }

    /// <summary>
    /// Every save sets IsActive true and IsTriggered false, so saving an edited reminder also makes
    /// it untriggered and active again. A new reminder carries Guid.Empty as its Id. The dialog
    /// closes only after OnSave has finished, so if the callback throws, the dialog stays open.
    /// </summary>
    private async Task SaveReminder()
    {
        if (TargetDate is null || CurrentTarget is null)
        {
            return;
        }

        var reminder = new TargetReminderDto
        {
            Id = ExistingReminder?.Id ?? Guid.Empty,
            TargetListItemId = CurrentTarget.Id,
            UserId = Guid.Empty,
            TargetDate = TargetDate.Value,
            CustomMessage = CustomMessage,
            IsActive = true,
            IsTriggered = false
        };

        await OnSave.InvokeAsync(reminder);
        IsVisible = false;
    }

    /// <summary>
    /// Does nothing when no existing reminder is loaded. Otherwise it closes only after OnDelete
    /// finishes.
    /// </summary>
    private async Task DeleteReminder()
    {
        if (ExistingReminder is not null)
        {
            await OnDelete.InvokeAsync(ExistingReminder.Id);
            IsVisible = false;
        }
    }

    /// <summary>
    /// Returns the session's whole map when the target lists no relevant filters. Otherwise it
    /// keeps only the listed keys: relevant filters [A] with session entries A and B yield only A,
    /// and a listed filter with no session entry is simply absent.
    /// </summary>
    private Dictionary<Shared.Model.DTO.Settings.ECameraFilter, Shared.Model.DTO.Settings.UserFilterMoonAvoidanceProfileDto> GetFilterAssignmentsForTarget(List<Shared.Model.DTO.Settings.ECameraFilter>? relevantFilters)
    {
        var allFilterAssignments = SessionData.FilterMoonAvoidanceProfiles
                                  ?? new Dictionary<Shared.Model.DTO.Settings.ECameraFilter, Shared.Model.DTO.Settings.UserFilterMoonAvoidanceProfileDto>();

        // If no relevant filters are defined for this target, use all filter assignments
        if (relevantFilters == null || !relevantFilters.Any())
        {
            return allFilterAssignments;
        }

        // Filter the assignments to only include relevant filters for this target
        return allFilterAssignments
            .Where(kvp => relevantFilters.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }
}
