/*
 * Renders a dropdown for choosing an exposure template from a caller-supplied list, with a details
 * button and a modal dialog for the chosen template. The selected template's Guid Id is two-way
 * bound through Value and ValueChanged. SelectedTemplate resolves that Id against Templates on
 * every access and gates both the button and the dialog. BuildRenderTree drives the output:
 * RenderDropDown hands the dropdown item and value templates that call back into RenderItem and
 * RenderValue, and RenderDetailsDialog builds the dialog header and body from the same template.
 * The private _showDetails flag holds whether the dialog is open, and a style block is written
 * into every render.
 */
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.Scheduler;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Scheduler;

/// <summary>
/// Blazor component whose whole tree is built by hand in BuildRenderTree rather than from Razor
/// markup. Every element, attribute and child component gets a literal sequence number, so Blazor's
/// diff can match frames from one render to the next. Those literals must stay constant and
/// increase within each builder, including the blocks that are only emitted conditionally.
/// </summary>
public class ExposureTemplateSelector : ApplicationComponentBase
{
    /// <summary>
    /// Supplies the localized strings used for the placeholder, tooltips, labels and dialog text.
    /// Each lookup reads .Value, so the plain string is what gets rendered.
    /// </summary>
    [Inject] IStringLocalizer<AppRes> localizer { get; set; } = null!;

    /// <summary>
    /// List that both feeds the dropdown and is searched by SelectedTemplate. With the default
    /// empty list nothing resolves, so neither the details button nor the dialog appears.
    /// </summary>
    [Parameter, EditorRequired] public List<ExposureTemplateDto> Templates { get; set; } = new();
    /// <summary>
    /// Holds the Id of the chosen template. No template is selected when no entry in Templates has
    /// this Id, for example Guid.Empty.
    /// </summary>
    [Parameter] public Guid Value { get; set; }
    [Parameter] public EventCallback<Guid> ValueChanged { get; set; }
    /// <summary>
    /// Passed only to the dropdown; the details button and the dialog ignore it.
    /// </summary>
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool ShowInlineInfo { get; set; }
    /// <summary>
    /// When false the details button is never rendered, so _showDetails cannot be set to true and
    /// the dialog never opens.
    /// </summary>
    [Parameter] public bool ShowDetailsButton { get; set; } = true;
    
    /// <summary>
    /// True while the details dialog should be shown. The details button sets it, the dialog's
    /// Close button clears it, and the dialog's VisibleChanged callback keeps it in step with the
    /// dialog.
    /// </summary>
    private bool _showDetails;
    
    /// <summary>
    /// Does a linear search on every read, so each render recomputes it. Returns the first match if
    /// several templates share an Id, and null when none match.
    /// </summary>
    private ExposureTemplateDto? SelectedTemplate => Templates.FirstOrDefault(t => t.Id == Value);

    /// <summary>
    /// Runs when the dropdown reports a new selection. It stores the Guid locally before notifying
    /// the parent, so any render in the meantime shows the new choice. If the parent does not feed
    /// the value back, its next parameter update overwrites this local copy.
    /// </summary>
    private async Task OnValueChanged(Guid newValue)
    {
        Value = newValue;
        // Small delay to ensure popup state is fully cleared before parent processes change
        await Task.Delay(50);
        // The parent is told only after the delay, so callers see the change about 50 ms after the
        // user picks it.
        await ValueChanged.InvokeAsync(newValue);
    }

    /// <summary>
    /// Chooses the CSS colour class for a template's filter badge. StandardFilter wins over Filter,
    /// and L is used when both are null or the template is null. Example: StandardFilter null and
    /// Filter Ha gives "filter-Ha". Any enum value not listed falls back to "filter-L". The class
    /// names match the .filter-* rules in StyleMarkup.
    /// </summary>
    private string GetFilterColorClass(ExposureTemplateDto template)
    {
        var filter = template?.StandardFilter ?? template?.Filter ?? Shared.Model.DTO.Settings.ECameraFilter.L;
        return filter switch
        {
            Shared.Model.DTO.Settings.ECameraFilter.L => "filter-L",
            Shared.Model.DTO.Settings.ECameraFilter.R => "filter-R",
            Shared.Model.DTO.Settings.ECameraFilter.G => "filter-G",
            Shared.Model.DTO.Settings.ECameraFilter.B => "filter-B",
            Shared.Model.DTO.Settings.ECameraFilter.Ha => "filter-Ha",
            Shared.Model.DTO.Settings.ECameraFilter.Oiii => "filter-Oiii",
            Shared.Model.DTO.Settings.ECameraFilter.Sii => "filter-Sii",
            _ => "filter-L"
        };
    }

    /// <summary>
    /// Gives the short text shown in the filter tags. A non-blank FilterName is returned verbatim,
    /// but only when StandardFilter is null. Otherwise the resolved enum is used: Oiii becomes
    /// "O3", Sii becomes "S2", and the rest use their enum name. Example: StandardFilter null,
    /// Filter Ha and FilterName "Custom" gives "Custom". StandardFilter Oiii gives "O3" whatever
    /// FilterName holds.
    /// </summary>
    private string GetFilterShortName(ExposureTemplateDto template)
    {
        var filter = template?.StandardFilter ?? template?.Filter ?? Shared.Model.DTO.Settings.ECameraFilter.L;
        // The second condition is reached only after the first proves FilterName non-blank, which
        // means template is not null, so template.StandardFilter is safe to read here.
        if (!string.IsNullOrWhiteSpace(template?.FilterName) && template.StandardFilter is null)
        {
            return template.FilterName;
        }

        return filter switch
        {
            Shared.Model.DTO.Settings.ECameraFilter.Oiii => "O3",
            Shared.Model.DTO.Settings.ECameraFilter.Sii => "S2",
            _ => filter.ToString()
        };
    }

    /// <summary>
    /// Lays out a wrapper div around a flex row that holds the dropdown and the optional details
    /// button. The dialog and the style block come after the wrapper, as siblings at the
    /// component's root. The dropdown's helper uses sequence numbers 6 to 16, and the button uses
    /// 114 to 119. The dialog uses 120 to 129, and the style block uses 290.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "exposure-template-selector am-exposure-template-selector");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex gap-2 items-center");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex-1");
        RenderDropDown(builder);
        builder.CloseElement();

        // The button appears only when enabled and when Value resolves to a template in Templates,
        // so an unmatched Value hides it.
        if (ShowDetailsButton && SelectedTemplate is not null)
        {
            builder.OpenElement(114, "button");
            builder.AddAttribute(115, "type", "button");
            builder.AddAttribute(116, "class", "am-action-btn am-action-btn--icon exposure-details-btn");
            // The callback is created with this component as receiver, so Blazor re-renders after
            // the click. That render sees _showDetails true and emits the dialog.
            builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDetails = true; }));
            builder.AddAttribute(118, "title", localizer["ViewDetails"].Value);
            builder.AddMarkupContent(119, DetailsIconMarkup);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Reads SelectedTemplate once so the condition and the dialog fragments all use the same
        // template instance.
        var selected = SelectedTemplate;
        // The dialog is added to the tree only while the flag is set and a template resolves. When
        // the Close button clears the flag, the SfDialog component is removed from the tree, not
        // just hidden.
        if (_showDetails && selected is not null)
        {
            RenderDetailsDialog(builder, selected);
        }

        // Emitted as raw markup on every render of every instance, so each selector on a page
        // carries its own copy of the style block.
        builder.AddMarkupContent(290, StyleMarkup);
    }

    /// <summary>
    /// Configures the third-party SfDropDownList, keyed by Guid and bound to ExposureTemplateDto.
    /// Its ChildContent supplies the field mapping and the item and value templates. Those
    /// fragments are rendered inside the dropdown with their own builders, so the numbers 17 to 22
    /// and 88 are not in conflict with this builder's 6 to 16.
    /// </summary>
    private void RenderDropDown(RenderTreeBuilder builder)
    {
        // Each RenderFragment<T> receives the dropdown's item and returns a fragment that calls
        // RenderItem or RenderValue with the builder the dropdown supplies.
        RenderFragment<ExposureTemplateDto> itemTemplate = item => itemBuilder => RenderItem(itemBuilder, item);
        RenderFragment<ExposureTemplateDto> valueTemplate = item => valueBuilder => RenderValue(valueBuilder, item);

        RenderFragment childContent = content =>
        {
            content.OpenComponent<DropDownListFieldSettings>(17);
            // Maps the dropdown's value and text to ExposureTemplateDto's Id and Name properties
            // by name. Id is what flows into Value, and Name is the text the dropdown uses for the
            // item.
            content.AddComponentParameter(18, "Value", "Id");
            content.AddComponentParameter(19, "Text", "Name");
            content.CloseComponent();

            content.OpenComponent<DropDownListTemplates<ExposureTemplateDto>>(21);
            content.AddComponentParameter(22, "ItemTemplate", itemTemplate);
            content.AddComponentParameter(88, "ValueTemplate", valueTemplate);
            content.CloseComponent();
        };

        builder.OpenComponent<SfDropDownList<Guid, ExposureTemplateDto>>(6);
        builder.AddComponentParameter(7, "DataSource", Templates);
        builder.AddComponentParameter(8, "Value", Value);
        // The explicit Func<Guid, Task> selects the async factory overload, so the dropdown awaits
        // OnValueChanged, including its delay.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<Guid>(this, new Func<Guid, Task>(OnValueChanged)));
        builder.AddComponentParameter(10, "Placeholder", localizer["SelectExposureTemplate"].Value);
        builder.AddComponentParameter(11, "CssClass", "w-full am-select-control am-select-control--compact am-select-control--dialog exposure-template-dropdown exposure-template-dropdown--am");
        builder.AddComponentParameter(12, "PopupWidth", "380px");
        builder.AddComponentParameter(13, "PopupHeight", "min(360px, 55vh)");
        // This ZIndex is higher than the 220000 given to the details dialog, so the dropdown popup
        // stacks above the dialog when both are present.
        builder.AddComponentParameter(14, "ZIndex", 225000d);
        builder.AddComponentParameter(15, "Enabled", Enabled);
        builder.AddComponentParameter(16, "ChildContent", childContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one entry in the open dropdown list. The top line shows the filter tag, name,
    /// separator, exposure time, binning, and gain and offset when they are not negative. A hidden
    /// details panel follows, which the StyleMarkup hover rules reveal while the pointer is over
    /// the ℹ span, with no component state involved. Example: Binning 2, Gain 120 and Offset -1
    /// render "2×2" and "G120", with no offset span.
    /// </summary>
    private void RenderItem(RenderTreeBuilder builder, ExposureTemplateDto item)
    {
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "exposure-item-container");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "exposure-item");

        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "exposure-filter-tag " + GetFilterColorClass(item));
        builder.AddContent(29, GetFilterShortName(item));
        builder.CloseElement();

        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "exposure-item-name");
        builder.AddContent(33, item.Name);
        builder.CloseElement();

        builder.AddMarkupContent(35, "<span class=\"exposure-item-sep\">·</span>");

        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "exposure-item-info");
        builder.AddContent(38, item.ExposureTimeSeconds);
        builder.AddContent(39, "s");
        builder.CloseElement();

        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "exposure-item-info");
        builder.AddContent(43, item.Binning);
        builder.AddMarkupContent(44, "×");
        builder.AddContent(45, item.Binning);
        builder.CloseElement();

        // Negative Gain and Offset act as "not set": the span is skipped, while zero is still
        // shown, for example "G0".
        if (item.Gain >= 0)
        {
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "exposure-item-info");
            builder.AddContent(48, "G");
            builder.AddContent(49, item.Gain);
            builder.CloseElement();
        }

        if (item.Offset >= 0)
        {
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "exposure-item-info");
            builder.AddContent(52, "O");
            builder.AddContent(53, item.Offset);
            builder.CloseElement();
        }

        // Only a hover target; it has no click handler, and the details panel below is shown
        // purely by CSS sibling selectors.
        builder.AddMarkupContent(54, "<span class=\"exposure-expand-btn\" title=\"Show details\">ℹ</span>");
        builder.CloseElement();

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "exposure-item-details");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "exposure-details-grid");

        builder.AddMarkupContent(60, "<span class=\"detail-label\">Priority</span>");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, "class", "detail-value");
        builder.AddContent(63, item.DefaultFilterPriority);
        builder.CloseElement();

        builder.AddMarkupContent(65, "<span class=\"detail-label\">Twilight</span>");
        builder.OpenElement(66, "span");
        builder.AddAttribute(67, "class", "detail-value");
        builder.AddContent(68, item.AcceptableTwilight);
        builder.CloseElement();

        builder.AddMarkupContent(70, "<span class=\"detail-label\">Dither</span>");
        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "detail-value");
        // A dither interval of zero or less shows "Default". Example: DitherEveryX 3 gives "Every
        // 3".
        builder.AddContent(73, item.DitherEveryX > 0 ? $"Every {item.DitherEveryX}" : "Default");
        builder.CloseElement();

        builder.AddMarkupContent(75, "<span class=\"detail-label\">Min Alt</span>");
        builder.OpenElement(76, "span");
        builder.AddAttribute(77, "class", "detail-value");
        // Zero is shown as "0°" because the test is >= 0; only negative altitudes show "Default".
        builder.AddContent(78, item.MinAltitude >= 0d ? $"{item.MinAltitude}°" : "Default");
        builder.CloseElement();

        builder.AddMarkupContent(80, "<span class=\"detail-label\">Readout</span>");
        builder.OpenElement(81, "span");
        builder.AddAttribute(82, "class", "detail-value");
        builder.AddContent(83, item.ReadoutMode ?? "Default");
        builder.CloseElement();

        // The Moon row is left out of the grid entirely when the profile name is null or empty,
        // rather than shown with a placeholder.
        if (!string.IsNullOrEmpty(item.MoonAvoidanceProfileName))
        {
            builder.AddMarkupContent(84, "<span class=\"detail-label\"><i class=\"e-icons e-eye mr-1\" aria-hidden=\"true\"></i>Moon</span>");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "detail-value");
            builder.AddContent(87, item.MoonAvoidanceProfileName);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the compact display of the selected item inside the closed dropdown. It shows the
    /// tag, name, exposure time, binning and gain, but not the offset. Given null it emits nothing,
    /// leaving the value area empty.
    /// </summary>
    private void RenderValue(RenderTreeBuilder builder, ExposureTemplateDto item)
    {
        if (item is null)
        {
            return;
        }

        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "exposure-value-display");

        builder.OpenElement(91, "span");
        builder.AddAttribute(92, "class", "exposure-filter-tag-sm " + GetFilterColorClass(item));
        builder.AddContent(93, GetFilterShortName(item));
        builder.CloseElement();

        builder.OpenElement(95, "span");
        builder.AddAttribute(96, "class", "exposure-value-name");
        builder.AddContent(97, item.Name);
        builder.CloseElement();

        builder.AddMarkupContent(99, "<span class=\"exposure-value-sep\">·</span>");

        builder.OpenElement(100, "span");
        builder.AddAttribute(101, "class", "exposure-value-info");
        builder.AddContent(102, item.ExposureTimeSeconds);
        builder.AddContent(103, "s");
        builder.CloseElement();

        builder.OpenElement(105, "span");
        builder.AddAttribute(106, "class", "exposure-value-info");
        builder.AddContent(107, item.Binning);
        builder.AddMarkupContent(108, "×");
        builder.AddContent(109, item.Binning);
        builder.CloseElement();

        if (item.Gain >= 0)
        {
            builder.OpenElement(110, "span");
            builder.AddAttribute(111, "class", "exposure-value-info");
            builder.AddContent(112, "G");
            builder.AddContent(113, item.Gain);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the dialog's header and body as DialogTemplates inside SfDialog's ChildContent. Both
    /// fragments capture the template passed in, so they show the template chosen at this render.
    /// The dialog is modal, attached to the page body, and has no built-in close icon; closing goes
    /// through the header button or the VisibleChanged callback.
    /// </summary>
    private void RenderDetailsDialog(RenderTreeBuilder builder, ExposureTemplateDto template)
    {
        RenderFragment dialogContent = content =>
        {
            content.OpenComponent<DialogTemplates>(130);
            content.AddComponentParameter(131, "Header", (RenderFragment)(header => RenderDialogHeader(header, template)));
            content.AddComponentParameter(155, "Content", (RenderFragment)(body => RenderDialogContent(body, template)));
            content.CloseComponent();
        };

        builder.OpenComponent<SfDialog>(120);
        builder.AddComponentParameter(121, "Target", "body");
        builder.AddComponentParameter(122, "IsModal", true);
        builder.AddComponentParameter(123, "Width", "420px");
        builder.AddComponentParameter(124, "ShowCloseIcon", false);
        builder.AddComponentParameter(125, "ZIndex", 220000d);
        builder.AddComponentParameter(126, "CssClass", "x-form-dialog am-dialog am-settings-dialog exposure-details-dialog");
        // Always true at this point, because the caller emits the dialog only while _showDetails
        // is set.
        builder.AddComponentParameter(127, "Visible", _showDetails);
        // Copies any visibility change reported by the dialog back into _showDetails, so a close
        // initiated by the dialog itself also removes it on the next render.
        builder.AddComponentParameter(128, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { _showDetails = visible; }));
        builder.AddComponentParameter(129, "ChildContent", dialogContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the header: a large filter badge, the template name, a localized subtitle, and a
    /// Close button. The badge colour comes from GetFilterColorClass, but its text comes from the
    /// template's EffectiveFilterName, not GetFilterShortName, so the header text can differ from
    /// the short tags in the dropdown.
    /// </summary>
    private void RenderDialogHeader(RenderTreeBuilder builder, ExposureTemplateDto template)
    {
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "am-settings-dialog__header flex items-center justify-between gap-4");

        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "exposure-dialog-header min-w-0");

        builder.OpenElement(136, "span");
        builder.AddAttribute(137, "class", "exposure-filter-badge-lg " + GetFilterColorClass(template));
        builder.AddContent(138, template.EffectiveFilterName);
        builder.CloseElement();

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "exposure-dialog-title min-w-0");
        builder.OpenElement(142, "span");
        builder.AddAttribute(143, "class", "font-semibold text-base");
        builder.AddContent(144, template.Name);
        builder.CloseElement();
        builder.OpenElement(146, "span");
        builder.AddAttribute(147, "class", "text-xs text-gray-500");
        builder.AddContent(148, localizer["ExposureTemplates"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(150, "button");
        builder.AddAttribute(151, "type", "button");
        builder.AddAttribute(152, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
        // Clearing the flag makes the next render skip RenderDetailsDialog, which takes the dialog
        // out of the tree.
        builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDetails = false; }));
        builder.AddContent(154, localizer["Close"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the dialog body. A four-column stats row shows exposure, binning, gain and offset.
    /// Below it come two grids of setting cards: observatory and equipment, then priority,
    /// twilight, moon profile, dither and optional readout. Unlike the dropdown's hover panel,
    /// missing values here show localized or dash placeholders rather than hiding rows, apart from
    /// readout.
    /// </summary>
    private void RenderDialogContent(RenderTreeBuilder builder, ExposureTemplateDto template)
    {
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "exposure-dialog-content");

        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "exposure-stats-row");

        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "exposure-stat exposure-stat-primary");
        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "exposure-stat-value");
        builder.AddContent(164, template.ExposureTimeSeconds);
        builder.AddMarkupContent(165, "<span class=\"text-sm\">s</span>");
        builder.CloseElement();
        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "exposure-stat-label");
        builder.AddContent(169, localizer["Exposure"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "exposure-stat");
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "exposure-stat-value");
        builder.AddContent(175, template.Binning);
        builder.AddMarkupContent(176, "×");
        builder.AddContent(177, template.Binning);
        builder.CloseElement();
        builder.AddMarkupContent(179, "<div class=\"exposure-stat-label\">Binning</div>");
        builder.CloseElement();

        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "exposure-stat");
        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "exposure-stat-value");
        // Negative gain or offset shows an em dash here, where the dropdown item drops the span
        // instead.
        builder.AddContent(185, template.Gain >= 0 ? template.Gain.ToString() : "—");
        builder.CloseElement();
        builder.AddMarkupContent(187, "<div class=\"exposure-stat-label\">Gain</div>");
        builder.CloseElement();

        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "exposure-stat");
        builder.OpenElement(191, "div");
        builder.AddAttribute(192, "class", "exposure-stat-value");
        builder.AddContent(193, template.Offset >= 0 ? template.Offset.ToString() : "—");
        builder.CloseElement();
        builder.AddMarkupContent(195, "<div class=\"exposure-stat-label\">Offset</div>");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(197, "div");
        builder.AddAttribute(198, "class", "exposure-settings-grid mb-3");
        // Each RenderSettingCard call takes twelve sequence numbers starting at the value passed.
        // That is why the starting values are spaced at least 12 apart, as in 199 then 212.
        RenderSettingCard(builder, 199, "exposure-setting-card", "<div class=\"exposure-setting-icon\"><i class=\"e-icons e-location\" aria-hidden=\"true\"></i></div>",
            localizer["Observatory"].Value, template.ObservatoryName ?? "—");
        RenderSettingCard(builder, 212, "exposure-setting-card", "<div class=\"exposure-setting-icon\"><i class=\"e-icons e-image\" aria-hidden=\"true\"></i></div>",
            localizer["Equipment"].Value, template.EquipmentName ?? "—");
        builder.CloseElement();

        builder.OpenElement(225, "div");
        builder.AddAttribute(226, "class", "exposure-settings-grid");
        RenderSettingCard(builder, 227, "exposure-setting-card", "<div class=\"exposure-setting-icon\"><i class=\"e-icons e-target\" aria-hidden=\"true\"></i></div>",
            localizer["PriorityDefault"].Value,
            template.DefaultFilterPriority >= 0 ? template.DefaultFilterPriority.ToString() : localizer["Default"].Value);
        RenderSettingCard(builder, 240, "exposure-setting-card", "<div class=\"exposure-setting-icon\"><i class=\"e-icons e-clock\" aria-hidden=\"true\"></i></div>",
            localizer["AcceptableTwilight"].Value, template.AcceptableTwilight.ToString());
        RenderSettingCard(builder, 253, "exposure-setting-card", "<div class=\"exposure-setting-icon\"><i class=\"e-icons e-eye\" aria-hidden=\"true\"></i></div>",
            localizer["MoonAvoidanceProfile"].Value, template.MoonAvoidanceProfileName ?? localizer["None"].Value);
        RenderSettingCard(builder, 266, "exposure-setting-card", "<div class=\"exposure-setting-icon\">↔\uFE0F</div>",
            localizer["DitherEveryDefault"].Value,
            template.DitherEveryX > 0 ? $"{template.DitherEveryX} frames" : localizer["Default"].Value);
        // The readout card is added only when a mode is set, and it spans both grid columns
        // through the col-span-2 rule in StyleMarkup.
        if (!string.IsNullOrEmpty(template.ReadoutMode))
        {
            RenderSettingCard(builder, 278, "exposure-setting-card col-span-2", "<div class=\"exposure-setting-icon\"><i class=\"e-icons e-bookmark\" aria-hidden=\"true\"></i></div>",
                localizer["ReadoutMode"].Value, template.ReadoutMode);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one icon, label and value card. It uses sequence numbers from sequence to sequence +
    /// 11, with sequence + 8 left unused, so callers must leave at least 12 numbers between starts.
    /// The icon markup is inserted as raw HTML. A null value renders no text.
    /// </summary>
    private static void RenderSettingCard(RenderTreeBuilder builder, int sequence, string cssClass, string iconMarkup, string label, string? value)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", cssClass);
        builder.AddMarkupContent(sequence + 2, iconMarkup);
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "class", "exposure-setting-content");
        builder.OpenElement(sequence + 5, "div");
        builder.AddAttribute(sequence + 6, "class", "exposure-setting-label");
        builder.AddContent(sequence + 7, label);
        builder.CloseElement();
        builder.OpenElement(sequence + 9, "div");
        builder.AddAttribute(sequence + 10, "class", "exposure-setting-value");
        builder.AddContent(sequence + 11, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Inline SVG icon for the details button, inserted as raw markup; its stroke uses
    /// currentColor, so it follows the button's text colour.
    /// </summary>
    private const string DetailsIconMarkup =
        "<svg class=\"w-4 h-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">" +
        "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 12a3 3 0 11-6 0 3 3 0 016 0z\"></path>" +
        "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M2.458 12C3.732 7.943 7.523 5 12 5c4.478 0 8.268 2.943 9.542 7-1.274 4.057-5.064 7-9.542 7-4.477 0-8.268-2.943-9.542-7z\"></path>" +
        "</svg>";

    /// <summary>
    /// Style rules for this component, emitted inline by BuildRenderTree. Some selectors match the
    /// dropdown popup through the exposure-template-dropdown--am class set in CssClass, not only
    /// under the wrapper div, so they still apply where the popup is rendered outside it. The
    /// .filter-* names must match the strings returned by GetFilterColorClass. The rules revealing
    /// .exposure-item-details on hover of .exposure-expand-btn rely on the element order built in
    /// RenderItem. Dark variants are keyed on both .dark and .e-dark ancestors.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .am-exposure-template-selector {
                width: 100%;
            }

            .am-exposure-template-selector .e-ddl.e-input-group,
            .am-exposure-template-selector .e-control-wrapper.e-ddl,
            .am-exposure-template-selector .e-input-group.e-control-wrapper.e-ddl {
                min-height: 2.5rem !important;
                border-radius: 0.95rem !important;
                background: color-mix(in srgb, var(--am-card-bg-soft) 94%, white) !important;
            }

            .dark .am-exposure-template-selector .e-ddl.e-input-group,
            .dark .am-exposure-template-selector .e-control-wrapper.e-ddl,
            .dark .am-exposure-template-selector .e-input-group.e-control-wrapper.e-ddl,
            .e-dark .am-exposure-template-selector .e-ddl.e-input-group,
            .e-dark .am-exposure-template-selector .e-control-wrapper.e-ddl,
            .e-dark .am-exposure-template-selector .e-input-group.e-control-wrapper.e-ddl {
                background: color-mix(in srgb, var(--am-card-bg-soft) 94%, rgb(2 6 23)) !important;
            }

            .am-exposure-template-selector .e-input-value,
            .am-exposure-template-selector .e-input-value input,
            .am-exposure-template-selector .e-input,
            .am-exposure-template-selector input.e-input {
                font-weight: 600 !important;
            }

            .am-exposure-template-selector .e-popup.e-popup-open,
            .am-exposure-template-selector .e-ddl.e-popup,
            .e-ddl.e-popup.exposure-template-dropdown--am,
            div[id*='popup'].e-popup.exposure-template-dropdown--am {
                border-radius: 1.1rem !important;
                border: 1px solid var(--am-card-border-strong) !important;
                background: color-mix(in srgb, var(--am-card-bg) 98%, black) !important;
                box-shadow: 0 24px 56px rgba(2, 6, 23, 0.36) !important;
                overflow: hidden !important;
            }

            .e-popup.exposure-template-dropdown--am .e-content,
            .e-popup.exposure-template-dropdown--am .e-dropdownbase,
            .e-popup.exposure-template-dropdown--am .e-list-parent {
                background: transparent !important;
            }

            .e-popup.exposure-template-dropdown--am .e-list-item {
                margin: 0.25rem 0.35rem !important;
                border-radius: 0.9rem !important;
                padding: 0.45rem 0.55rem !important;
                min-height: unset !important;
                background: transparent !important;
                color: var(--am-text-strong) !important;
            }

            .e-popup.exposure-template-dropdown--am .e-list-item.e-active,
            .e-popup.exposure-template-dropdown--am .e-list-item.e-item-focus,
            .e-popup.exposure-template-dropdown--am .e-list-item:hover {
                background: color-mix(in srgb, var(--color-sf-primary) 12%, var(--am-card-bg-soft)) !important;
                color: var(--am-text-strong) !important;
            }

            .e-popup.exposure-template-dropdown--am .e-list-item.e-selected {
                background: color-mix(in srgb, var(--color-sf-primary) 16%, var(--am-card-bg-soft)) !important;
                color: var(--am-text-strong) !important;
                box-shadow: inset 0 0 0 1px color-mix(in srgb, var(--color-sf-primary) 20%, transparent) !important;
            }

            /* Dropdown Item Container */
            .exposure-item-container {
                padding: 0.1rem 0;
                position: relative;
            }

            /* Dropdown Item Styles - Compact single line */
            .exposure-item {
                display: flex;
                align-items: center;
                gap: 6px;
                padding: 0.1rem 0;
                font-size: 0.78rem;
            }

            /* Expand button - reveals details on hover */
            .exposure-expand-btn {
                font-size: 12px;
                color: #6b7280;
                margin-left: auto;
                padding: 0 2px;
                cursor: help;
                background: none !important;
                border: none !important;
            }
            .exposure-expand-btn:hover {
                color: #3b82f6;
                background: none !important;
            }
            .exposure-expand-btn:hover + .exposure-item-details,
            .exposure-item-container .exposure-expand-btn:hover ~ .exposure-item-details {
                display: block;
            }

            /* Hover-reveal details (only on expand button hover) */
            .exposure-item-details {
                display: none;
                padding: 0.45rem 0.55rem;
                margin-top: 4px;
                background: color-mix(in srgb, var(--am-card-bg-soft) 96%, white);
                border-radius: 0.8rem;
                border: 1px solid var(--am-card-border-strong);
            }
            .exposure-item:has(.exposure-expand-btn:hover) + .exposure-item-details,
            .exposure-expand-btn:hover ~ .exposure-item-details {
                display: block;
            }

            /* Details grid layout */
            .exposure-details-grid {
                display: grid;
                grid-template-columns: auto 1fr;
                gap: 2px 8px;
                font-size: 10px;
            }
            .detail-label {
                color: #64748b;
                font-weight: 500;
            }
            .detail-value {
                color: #334155;
            }

            .exposure-item-name {
                font-weight: 600;
                color: var(--am-text-strong);
                flex-shrink: 1;
                overflow: hidden;
                text-overflow: ellipsis;
                white-space: nowrap;
                max-width: 120px;
            }

            .exposure-item-sep {
                color: var(--am-text-subtle);
                flex-shrink: 0;
            }

            .exposure-item-info {
                color: var(--am-text-subtle);
                font-size: 0.72rem;
                flex-shrink: 0;
            }

            .exposure-item-moon {
                font-size: 10px;
                flex-shrink: 0;
                margin-left: auto;
            }

            /* Filter Tags - Compact centered */
            .exposure-filter-tag, .exposure-filter-tag-sm, .exposure-filter-badge-lg {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                font-weight: 600;
                border-radius: 3px;
                flex: 0 0 auto;
                text-align: center;
            }
            .exposure-filter-tag { padding: 0 4px; font-size: 9px; height: 13px; line-height: 13px; width: fit-content; min-width: 18px; }
            .exposure-filter-tag-sm { padding: 0 4px; font-size: 9px; height: 13px; line-height: 13px; width: fit-content; min-width: 18px; margin-right: 2px; }
            .exposure-filter-badge-lg { padding: 6px 12px; font-size: 14px; min-width: 44px; }

            .filter-L { background: #e5e7eb; color: #374151; }
            .filter-R { background: #fee2e2; color: #991b1b; }
            .filter-G { background: #dcfce7; color: #166534; }
            .filter-B { background: #dbeafe; color: #1e40af; }
            .filter-Ha { background: #ffe4e6; color: #be123c; }
            .filter-Oiii { background: #cffafe; color: #0e7490; }
            .filter-Sii { background: #ffedd5; color: #c2410c; }

            /* Value Display (selected item) */
            .exposure-value-display {
                display: flex;
                align-items: center;
                gap: 6px;
                padding: 2px 4px;
                height: 100%;
            }
            .exposure-value-name { font-weight: 600; font-size: 0.8rem; color: var(--am-text-strong); }
            .exposure-value-sep { color: var(--am-text-subtle); font-size: 0.65rem; }
            .exposure-value-info { font-size: 0.72rem; color: var(--am-text-subtle); }

            /* Details Button */
            .exposure-details-btn {
                display: flex;
                align-items: center;
                justify-content: center;
                flex: 0 0 auto;
            }

            /* Dialog Styles */
            .exposure-dialog-header {
                display: flex;
                align-items: center;
                gap: 12px;
            }
            .exposure-dialog-title {
                display: flex;
                flex-direction: column;
            }

            .exposure-dialog-content {
                padding: 16px 0;
            }

            .exposure-stats-row {
                display: grid;
                grid-template-columns: repeat(4, 1fr);
                gap: 8px;
                margin-bottom: 20px;
            }

            .exposure-stat {
                text-align: center;
                padding: 12px 8px;
                background: #f9fafb;
                border-radius: 8px;
            }
            .exposure-stat-primary {
                background: linear-gradient(135deg, #3b82f6 0%, #2563eb 100%);
                color: white;
            }
            .exposure-stat-primary .exposure-stat-label { color: rgba(255,255,255,0.8); }

            .exposure-stat-value {
                font-size: 18px;
                font-weight: 700;
                line-height: 1.2;
            }
            .exposure-stat-label {
                font-size: 10px;
                color: #6b7280;
                text-transform: uppercase;
                letter-spacing: 0.5px;
                margin-top: 2px;
            }

            .exposure-settings-grid {
                display: grid;
                grid-template-columns: repeat(2, 1fr);
                gap: 10px;
            }

            .exposure-setting-card {
                display: flex;
                align-items: center;
                gap: 10px;
                padding: 10px 12px;
                background: #f9fafb;
                border-radius: 8px;
                border: 1px solid #f3f4f6;
            }
            .exposure-setting-card.col-span-2 { grid-column: span 2; }

            .exposure-setting-icon {
                font-size: 16px;
                width: 24px;
                text-align: center;
            }
            .exposure-setting-content { flex: 1; }
            .exposure-setting-label {
                font-size: 10px;
                color: #9ca3af;
                text-transform: uppercase;
                letter-spacing: 0.3px;
            }
            .exposure-setting-value {
                font-size: 13px;
                font-weight: 500;
                color: #374151;
            }

            .exposure-dialog-footer {
                display: flex;
                justify-content: flex-end;
                padding: 8px 0;
            }

            /* Dark mode */
            .e-dark .exposure-item-details,
            .dark .exposure-item-details { background: color-mix(in srgb, var(--am-card-bg-soft) 94%, rgb(2 6 23)); border-color: var(--am-card-border-strong); }
            .e-dark .detail-label,
            .dark .detail-label { color: var(--am-text-subtle); }
            .e-dark .detail-value,
            .dark .detail-value { color: var(--am-text-strong); }
            .e-dark .exposure-expand-btn:hover,
            .dark .exposure-expand-btn:hover { color: #60a5fa; background: transparent; }
            .e-dark .exposure-stat,
            .dark .exposure-stat { background: #1f2937; }
            .e-dark .exposure-setting-card,
            .dark .exposure-setting-card { background: #1f2937; border-color: #374151; }
            .e-dark .exposure-setting-value,
            .dark .exposure-setting-value { color: #e5e7eb; }
        </style>
        """;
}
