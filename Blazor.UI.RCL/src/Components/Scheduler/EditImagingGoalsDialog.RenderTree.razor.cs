/*
 * Describes, by hand, the render tree of a modal dialog that edits one scheduler target's framing,
 * mosaic layout and imaging goals. Input controls bind to private fields of this component or
 * write straight onto _target. Their event callbacks pass edits to handler methods such as
 * HandleMosaicConfigChange and OnFramingCoordinatesChanged, after which Blazor renders the tree
 * again. Several flags steer the layout: _showFramingEditor and _showMosaicConfiguration fold
 * their sections, while _isMosaic and _useCustomPanelGoals choose between a per-panel goal editor
 * and a single shared goal list. The content stays empty until _target is set. The captured
 * _dialog and _framingSkyAtlas references let other methods drive the live components, and a fixed
 * style block after the dialog supplies the classes the markup uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using DomChangeEventArgs = Microsoft.AspNetCore.Components.ChangeEventArgs;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class EditImagingGoalsDialog : ApplicationComponentBase
{
    /// <summary>
    /// The render tree is written by hand, so every sequence number has to stay a fixed literal
    /// tied to its source position. The diff uses these numbers to match old and new frames.
    /// Reusing one, or making it depend on runtime values, makes Blazor patch the wrong element or
    /// rebuild whole subtrees.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        // Target receives DialogTarget, the element the dialog is placed in. With Width and Height
        // both at 100%, the dialog covers that whole element instead of sizing itself to its
        // content.
        builder.AddComponentParameter(1, "Target", DialogTarget);
        builder.AddComponentParameter(2, "Width", "100%");
        builder.AddComponentParameter(3, "Height", "100%");
        // IsModal adds an overlay behind the dialog, so the page underneath cannot be used while
        // the goals are open for editing. Dragging is still allowed on the dialog itself.
        builder.AddComponentParameter(4, "IsModal", true);
        builder.AddComponentParameter(5, "ShowCloseIcon", false);
        builder.AddComponentParameter(6, "AllowDragging", true);
        // The dialog is created hidden. This render only describes its contents, and the Visible
        // parameter is always passed as false from here.
        builder.AddComponentParameter(7, "Visible", false);
        // The edit-imaging-goals-dialog class is the scope that the selectors in the style block
        // at the end of this method depend on. Renaming it drops the panel-selector button
        // styling.
        builder.AddComponentParameter(8, "CssClass", "x-form-dialog am-dialog am-settings-dialog edit-imaging-goals-dialog");
        // The dialog body lives in one ChildContent fragment. It holds the templates, the footer
        // and the close event, so all dialog parts share this component's state and its re-render.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(dialog =>
        {
            // Header, Content and FooterTemplate are all attributes of one DialogTemplates
            // component. Each is a lambda that runs when the dialog renders that fragment, not
            // when BuildRenderTree itself runs. Every field it reads, such as _target or
            // _isMosaic, is therefore taken at that later moment.
            dialog.OpenComponent<DialogTemplates>(10);
            dialog.AddAttribute(11, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(12, "div");
                header.AddAttribute(13, "class", "am-settings-dialog__header flex items-center justify-between gap-4");
                // min-w-0 lets this flex child shrink below the width of its text. Without it, the
                // truncate class on the target name below could not cut a long name with an
                // ellipsis, and the Close button would be pushed out of the row.
                header.OpenElement(14, "div");
                header.AddAttribute(15, "class", "flex items-center gap-3 min-w-0");
                // AddMarkupContent inserts the string as raw HTML in one frame, so the icon is
                // never diffed piece by piece. Changing its look means editing this literal. The
                // trailing newline only adds whitespace between inline elements.
                header.AddMarkupContent(16, "<i class=\"e-icons e-target text-xl\"></i>\n");
                header.OpenElement(17, "div");
                header.OpenElement(18, "h2");
                header.AddAttribute(19, "class", "am-dialog-title am-settings-dialog__title mb-0");
                // The header reads _target with a null-conditional, so it still renders, with an
                // empty subtitle, before a target is loaded.
                header.AddContent(20, (string)localizer["ExposuresAndPanels"]);
                header.CloseElement();
                header.AddMarkupContent(21, "\n");
                header.OpenElement(22, "p");
                header.AddAttribute(23, "class", "text-sm text-gray-600 dark:text-gray-400 mb-0 truncate");
                header.AddContent(24, _target?.Name);
                header.CloseElement();
                header.CloseElement();
                header.CloseElement();
                header.AddMarkupContent(25, "\n");
                // A plain HTML button is used here instead of SfButton. Its type of button stops
                // it from acting as a submit button if the dialog is ever placed inside a form
                // element.
                header.OpenElement(26, "button");
                header.AddAttribute(27, "type", "button");
                header.AddAttribute(28, "class", "am-settings-dialog__close rounded-full border border-slate-300 px-3 py-1.5 text-sm font-medium text-slate-700 transition hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
                // The Close button in the header goes through Cancel, not straight to the dialog.
                // The close icon is turned off, so this is the only close control in the header.
                header.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                // Casting the localizer result to string takes the Value of the LocalizedString.
                // When a key has no resource, that value is the key name itself, so a missing
                // entry shows the text Close instead of an empty button.
                header.AddContent(30, (string)localizer["Close"]);
                header.CloseElement();
                header.CloseElement();
            }));
            // The content is laid out from top to bottom: the optional error banner, the framing
            // section, the mosaic section, and then a goal editor area. Once a target exists, both
            // sections are always present as cards, and only their bodies fold.
            dialog.AddAttribute(31, "Content", (RenderFragment)(content =>
            {
                // With no target, the content area stays empty and nothing below is built. Every
                // later use of _target in this fragment depends on this guard, because none of
                // them checks for null again.
                if (_target == null)
                {
                    return;
                }

                // This outer div scrolls vertically inside the full-height dialog. Long goal lists
                // therefore scroll within the content area, and the header and footer fragments do
                // not move with them.
                content.OpenElement(32, "div");
                content.AddAttribute(33, "class", "h-full overflow-y-auto x-dialog-form am-dialog-form am-settings-surface");
                content.OpenElement(34, "div");
                content.AddAttribute(35, "class", "flex flex-col gap-3 p-3 md:gap-4 md:p-4");

                // Validation error banner
                if (!string.IsNullOrEmpty(_validationError))
                {
                    // Null and empty both count as no error. Setting the message to string.Empty,
                    // as the dismiss button below does, removes the whole banner on the next
                    // render.
                    content.OpenElement(36, "div");
                    content.AddAttribute(37, "class", "flex items-start gap-3 p-4 bg-red-50 dark:bg-red-900/20 border border-red-200 dark:border-red-800 rounded-lg");
                    // Only the message text in this banner changes. The icon and the heading are
                    // fixed markup.
                    content.AddMarkupContent(38, "<div class=\"flex-shrink-0\"><svg class=\"w-5 h-5 text-red-600 dark:text-red-400\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M10 18a8 8 0 100-16 8 8 0 000 16zM8.707 7.293a1 1 0 00-1.414 1.414L8.586 10l-1.293 1.293a1 1 0 101.414 1.414L10 11.414l1.293 1.293a1 1 0 001.414-1.414L11.414 10l1.293-1.293a1 1 0 00-1.414-1.414L10 8.586 8.707 7.293z\" clip-rule=\"evenodd\"></path></svg></div>\n");
                    content.OpenElement(39, "div");
                    content.AddAttribute(40, "class", "flex-1");
                    content.AddMarkupContent(41, "<h4 class=\"text-sm font-semibold text-red-800 dark:text-red-200 mb-1\">Validation Error</h4>\n");
                    content.OpenElement(42, "p");
                    content.AddAttribute(43, "class", "text-sm text-red-700 dark:text-red-300");
                    // AddContent renders the message as text. Any angle brackets or ampersands in
                    // a validation message are encoded and shown literally, not parsed as HTML.
                    content.AddContent(44, _validationError);
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(45, "\n");
                    // The dismiss button sits inside the banner, so it disappears together with
                    // the banner once the message is cleared.
                    content.OpenElement(46, "button");
                    content.AddAttribute(47, "type", "button");
                    // Dismissing only clears the message shown. It changes no edited values, so a
                    // later check can show the banner again.
                    content.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _validationError = string.Empty; }));
                    content.AddAttribute(49, "class", "flex-shrink-0 text-red-400 hover:text-red-600 dark:text-red-500 dark:hover:text-red-300");
                    content.AddMarkupContent(50, "<svg class=\"w-4 h-4\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M4.293 4.293a1 1 0 011.414 0L10 8.586l4.293-4.293a1 1 0 111.414 1.414L11.414 10l4.293 4.293a1 1 0 01-1.414 1.414L10 11.414l-4.293 4.293a1 1 0 01-1.414-1.414L8.586 10 4.293 5.707a1 1 0 010-1.414z\" clip-rule=\"evenodd\"></path></svg>");
                    content.CloseElement();
                    content.CloseElement();
                }

                // Framing section
                content.OpenElement(51, "section");
                content.AddAttribute(52, "class", "rounded-xl border border-slate-200 bg-white/70 p-3 shadow-sm dark:border-slate-700 dark:bg-slate-900/40");
                // The whole header row is one button, so a click on the title, the summary or the
                // arrow toggles the editor in the same way. With type button, it never submits a
                // form.
                content.OpenElement(53, "button");
                content.AddAttribute(54, "type", "button");
                content.AddAttribute(55, "class", "flex w-full items-center justify-between gap-3 text-left");
                // The framing section folds open and closed. Its summary line is always rendered,
                // so the current framing stays visible while the editor is collapsed.
                content.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFramingEditor));
                content.OpenElement(57, "div");
                content.AddAttribute(58, "class", "min-w-0 flex-1 pr-2");
                content.AddMarkupContent(59, "<div class=\"text-sm font-semibold text-gray-900 dark:text-white\">Change Framing via SkyAtlas</div>\n");
                content.OpenElement(60, "div");
                // The summary is kept to one line. overflow-hidden, text-ellipsis and
                // whitespace-nowrap cut a long summary with an ellipsis, and min-w-0 on the parent
                // div lets it shrink enough for that to take effect.
                content.AddAttribute(61, "class", "max-w-full overflow-hidden text-ellipsis whitespace-nowrap text-xs text-gray-500 dark:text-gray-400");
                content.AddContent(62, GetFramingSummaryText());
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(63, "\n");
                content.OpenElement(64, "span");
                content.AddAttribute(65, "class", "text-xs text-gray-500 dark:text-gray-400");
                // The arrow reads the same _showFramingEditor flag as the block below: ▲ while the
                // editor is open and ▼ while it is folded. It can never disagree with what is
                // shown.
                content.AddContent(66, _showFramingEditor ? "▲" : "▼");
                content.CloseElement();
                content.CloseElement();

                // The coordinate inputs, the PA controls and the Sky Atlas exist only while the
                // framing editor is open. The atlas component is torn down when the section
                // collapses.
                if (_showFramingEditor)
                {
                    // The open editor stacks several parts in one column with gap-4: the
                    // coordinate and PA layout, the overlay checkbox, the optional compare
                    // selector, the help text and the atlas.
                    content.OpenElement(67, "div");
                    content.AddAttribute(68, "class", "mt-4 flex flex-col gap-4");
                    content.OpenElement(69, "div");
                    // The framing-layout and framing-coordinate classes have no utility fallback,
                    // so their layout comes only from the style block at the end of this method.
                    // There the layout is one column until 1280px. From that width the coordinates
                    // take about 1.45 parts of the width, and the PA controls take a column of at
                    // least 18rem.
                    content.AddAttribute(70, "class", "edit-imaging-goals-dialog__framing-layout");
                    content.OpenElement(71, "div");
                    content.AddAttribute(72, "class", "edit-imaging-goals-dialog__framing-coordinates");
                    content.OpenElement(73, "div");
                    // Below 1280px, the coordinate inputs and the Apply Current Center button
                    // stack in one column. From 1280px, the style block puts them side by side,
                    // with the button aligned to the bottom of the inputs.
                    content.AddAttribute(74, "class", "edit-imaging-goals-dialog__framing-coordinate-row");
                    content.OpenElement(75, "div");
                    content.AddAttribute(76, "class", "edit-imaging-goals-dialog__framing-coordinate-inputs");
                    content.OpenComponent<MaskedEditableCoordinates>(77);
                    // RA is passed in the unit that _framingRightAscension holds. The atlas center
                    // further down converts that value with a factor of 15, so the coordinate
                    // component and the atlas see the same position in different units.
                    content.AddComponentParameter(78, "RA", _framingRightAscension);
                    content.AddComponentParameter(79, "Dec", _framingDeclination);
                    // Coordinate edits come back as an (RA, Dec) tuple. They are handled by
                    // OnFramingCoordinatesChanged and are not bound straight to the two fields.
                    content.AddComponentParameter(80, "OnCoordinatesChanged", EventCallback.Factory.Create<(double, double)>(this, OnFramingCoordinatesChanged));
                    // Updates are requested on every coordinate change, not only on commit, so the
                    // preview can follow the values as they are typed.
                    content.AddComponentParameter(81, "AlwaysUpdateOnCoordChange", true);
                    content.AddComponentParameter(82, "ShowFormatToggle", true);
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(83, "\n");
                    // This is a Syncfusion button, unlike the plain header buttons. Its click is
                    // wired through the OnClick component parameter, not an onclick attribute, and
                    // its label comes in as ChildContent.
                    content.OpenComponent<SfButton>(84);
                    content.AddComponentParameter(85, "CssClass", "am-action-btn am-action-btn--primary edit-imaging-goals-dialog__current-center-btn");
                    // This button takes the atlas's present view center as the target center. The
                    // help text below says the coordinates stay unchanged until it is clicked.
                    content.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UseCurrentSkyAtlasCenterAsync));
                    content.AddAttribute(87, "ChildContent", (RenderFragment)(buttonContent =>
                    {
                        // The help paragraph further down tells the user to click this button by
                        // this name, so the two strings need to change together.
                        buttonContent.AddMarkupContent(88, "\n    Apply Current Center\n");
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(89, "\n");

                    // Position angle input and slider
                    content.OpenElement(90, "div");
                    content.AddAttribute(91, "class", "edit-imaging-goals-dialog__framing-pa");
                    content.AddMarkupContent(92, "<label class=\"edit-imaging-goals-dialog__framing-pa-label\">PA (°)</label>\n");
                    content.OpenElement(93, "div");
                    // From 900px wide, the style block lays this row out as two columns: a numeric
                    // box of 7.5 to 8.75rem and a slider of 15 to 24rem. Below 900px, both take
                    // the full width and stack.
                    content.AddAttribute(94, "class", "edit-imaging-goals-dialog__framing-pa-row");
                    content.OpenElement(95, "div");
                    content.AddAttribute(96, "class", "edit-imaging-goals-dialog__framing-pa-input");
                    // The numeric PA box uses a nullable double, so it can be cleared to empty.
                    // The slider uses a plain double, which is why the two hold separate fields.
                    content.OpenComponent<SfNumericTextBox<double?>>(97);
                    content.AddComponentParameter(98, "Format", "0.0");
                    content.AddComponentParameter(99, "Decimals", (int?)1);
                    // These numeric literals are cast to double? to match
                    // SfNumericTextBox<double?>. Parameters are assigned from object by name. A
                    // plain 1, 0 or 360 would be boxed as int, and a boxed int cannot be unboxed
                    // as double?, so setting the parameters would fail at render time.
                    content.AddComponentParameter(100, "Step", (double?)1);
                    // Both the PA box and the slider are limited to 0–360 degrees. The box steps
                    // by 1.0 and shows one decimal; the slider steps by 0.5.
                    content.AddComponentParameter(101, "Min", (double?)0);
                    content.AddComponentParameter(102, "Max", (double?)360);
                    // The placeholder shows only while the value is null. A cleared box therefore
                    // looks like 0.0, although _framingPa is then null and not 0. Handlers that
                    // read _framingPa have to tell these two cases apart.
                    content.AddComponentParameter(103, "Placeholder", "0.0");
                    content.AddComponentParameter(104, "ShowSpinButton", true);
                    content.AddComponentParameter(105, "Width", "100%");
                    content.AddComponentParameter(106, "Value", _framingPa);
                    // EventCallback wraps this async lambda, so the dialog renders again after
                    // OnFramingPaInputChangedAsync finishes. It also renders once earlier if that
                    // method yields at an await before it finishes.
                    content.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<double?>(this, async value =>
                    {
                        // The field is assigned before the handler is awaited, so
                        // OnFramingPaInputChangedAsync reads the new value, not the previous one.
                        _framingPa = value;
                        await OnFramingPaInputChangedAsync();
                    }));
                    // ValueExpression tells the component which field it is bound to, for
                    // validation messages and field identity. It must name the same field that the
                    // ValueChanged lambda writes.
                    content.AddComponentParameter(108, "ValueExpression", (Expression<Func<double?>>)(() => _framingPa));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(109, "\n");
                    content.OpenElement(110, "div");
                    content.AddAttribute(111, "class", "edit-imaging-goals-dialog__framing-pa-slider");
                    content.OpenElement(112, "div");
                    // The slider track has the same 2.75rem minimum height as the numeric box
                    // wrapper. In the two-column layout, the slider therefore lines up vertically
                    // with the box.
                    content.AddAttribute(113, "class", "edit-imaging-goals-dialog__framing-pa-slider-track");
                    // The slider keeps its own value in _framingPaSliderValue. Any agreement
                    // between the slider and the text box has to come from the two change
                    // handlers; the binding does not provide it.
                    content.OpenComponent<SfSlider<double>>(114);
                    // The d suffix makes Min and Max double literals so they match
                    // SfSlider<double>; the 0.5 given for Step is already a double. As with the
                    // box above, a boxed int would not convert to the double parameters of the
                    // slider.
                    content.AddComponentParameter(115, "Min", 0d);
                    content.AddComponentParameter(116, "Max", 360d);
                    content.AddComponentParameter(117, "Step", 0.5);
                    // MinRange draws a filled bar from 0 up to the handle, so the bar length shows
                    // the angle against the 0–360 scale.
                    content.AddComponentParameter(118, "Type", SliderType.MinRange);
                    // am-pa-slider ties this slider to rules in the style block. Those rules clear
                    // the default track border and shadow, draw a 0.4rem rounded track with a blue
                    // gradient range bar, and give the handle a light fill and a soft shadow.
                    content.AddComponentParameter(119, "CssClass", "am-pa-slider w-full");
                    content.AddComponentParameter(120, "Value", _framingPaSliderValue);
                    content.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<double>(this, async value =>
                    {
                        // As with the text box, the new slider value is stored before its handler
                        // runs, so the handler sees the angle the user just chose.
                        _framingPaSliderValue = value;
                        await OnFramingPaSliderChangedAsync();
                    }));
                    content.AddComponentParameter(122, "ValueExpression", (Expression<Func<double>>)(() => _framingPaSliderValue));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(123, "\n");
                    // The five labels are fixed text. They match the slider's Min and Max only
                    // while those stay at 0 and 360.
                    content.AddMarkupContent(124, "<div class=\"am-pa-slider-labels mt-2\"><span>0</span>\n<span>90</span>\n<span>180</span>\n<span>270</span>\n<span>360</span></div>");
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(125, "\n\n");

                    content.OpenElement(126, "div");
                    content.AddAttribute(127, "class", "flex flex-wrap items-center gap-2");
                    content.OpenComponent<SfCheckBox<bool>>(128);
                    // This setting changes only the preview. The handler marks the preview dirty
                    // while keeping the current view, and it never touches the target coordinates.
                    content.AddComponentParameter(129, "Checked", _framingOverlayFollowsPan);
                    content.AddComponentParameter(130, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        _framingOverlayFollowsPan = value;
                        MarkFramingPreviewDirtyKeepView();
                    }));
                    content.AddComponentParameter(131, "CheckedExpression", (Expression<Func<bool>>)(() => _framingOverlayFollowsPan));
                    content.CloseComponent();
                    content.AddMarkupContent(132, "\n");
                    // The text is a plain span and not a label element, so clicking the text does
                    // not toggle the checkbox. Only a click on the box itself changes the setting.
                    content.AddMarkupContent(133, "<span class=\"text-xs text-gray-600 dark:text-gray-400\">Equipment FOV overlay follows while panning</span>");
                    content.CloseElement();

                    // The compare selector is rendered only when there is at least one
                    // contributor. An empty list hides it completely, including the "no overlay"
                    // choice.
                    if (_framingCompareContributors.Count > 0)
                    {
                        // The grid holds a single cell. From the xl breakpoint, where two equal
                        // columns are defined, the contributor selector therefore takes the left
                        // half of the width.
                        content.OpenElement(134, "div");
                        content.AddAttribute(135, "class", "grid grid-cols-1 gap-3 xl:grid-cols-[minmax(0,1fr)_minmax(0,1fr)]");
                        content.OpenElement(136, "div");
                        content.AddMarkupContent(137, "<label class=\"mb-2 block text-xs font-medium text-gray-700 dark:text-gray-300\">Compare To Contributor</label>\n");
                        // The value attribute is written on every render. After
                        // OnFramingCompareContributorChanged updates
                        // _selectedFramingCompareContributorUserId, the shown choice follows that
                        // field, not just the option the user last clicked.
                        content.OpenElement(138, "select");
                        content.AddAttribute(139, "class", "w-full rounded-xl border border-gray-300 bg-white px-3 py-2 text-sm dark:border-gray-700 dark:bg-gray-800 dark:text-white");
                        // When no contributor is selected, the select is given an empty value,
                        // which matches the first option. That option is the "no compare overlay"
                        // state.
                        content.AddAttribute(140, "value", _selectedFramingCompareContributorUserId?.ToString() ?? string.Empty);
                        // A plain HTML select is used, so the choice arrives as a DOM change event
                        // carrying the option's string value. OnFramingCompareContributorChanged
                        // has to turn that string back into a user id, or treat it as none.
                        content.AddAttribute(141, "onchange", EventCallback.Factory.Create<DomChangeEventArgs>(this, OnFramingCompareContributorChanged));
                        content.OpenElement(142, "option");
                        content.AddAttribute(143, "value");
                        content.AddContent(144, "No compare overlay");
                        content.CloseElement();
                        // Each option's value is the contributor's UserId, so the selected string
                        // matches one option only if UserId renders the same way as the selected
                        // id's ToString().
                        foreach (var contributor in _framingCompareContributors)
                        {
                            // The option frames reuse the same sequence numbers on every pass and
                            // carry no key, so Blazor matches them by position. If the contributor
                            // list changes, the existing option elements are updated in place with
                            // new text and values instead of being moved.
                            content.OpenElement(145, "option");
                            content.AddAttribute(146, "value", contributor.UserId);
                            // The visible text comes from GetFramingCompareContributorLabel, while
                            // the value stays the raw id. Labels can therefore change without
                            // affecting which contributor a choice selects.
                            content.AddContent(147, GetFramingCompareContributorLabel(contributor));
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                    }

                    content.AddMarkupContent(148, "<p class=\"text-xs text-gray-500 dark:text-gray-400\">\n    Pan the Sky Atlas preview, then apply the current center to update the target coordinates.\n    If the overlay follows while panning, the target coordinates still stay unchanged until you click <span class=\"font-medium\">Apply Current Center</span>.\n</p>\n\n");
                    content.OpenElement(149, "div");
                    // overflow-hidden together with rounded-xl clips the atlas to the rounded
                    // border. The dark background fills any area the atlas does not cover.
                    content.AddAttribute(150, "class", "overflow-hidden rounded-xl border border-slate-200 bg-slate-950 dark:border-slate-700");
                    content.OpenComponent<SkyAtlasComponent>(151);
                    content.AddComponentParameter(152, "Compact", true);
                    content.AddComponentParameter(153, "ShowSidePanel", (bool?)false);
                    content.AddComponentParameter(154, "Height", FramingSkyAtlasHeight);
                    // The atlas takes its center RA in degrees, while the framing RA is multiplied
                    // by 15, the hours-to-degrees factor. For example, 5.5 h becomes 82.5°. Dec is
                    // passed unchanged.
                    content.AddComponentParameter(155, "CenterRa", (double?)(_framingRightAscension * 15.0));
                    content.AddComponentParameter(156, "CenterDec", (double?)_framingDeclination);
                    // OnInteractiveReady signals that the atlas can take interaction. Work that
                    // needs a live atlas belongs in HandleFramingSkyAtlasInteractiveReadyAsync,
                    // not in the render.
                    content.AddComponentParameter(157, "OnInteractiveReady", EventCallback.Factory.Create(this, HandleFramingSkyAtlasInteractiveReadyAsync));
                    // The atlas is keyed by _framingAtlasInstanceKey. Changing that key makes
                    // Blazor throw away the current atlas and build a new one instead of updating
                    // it in place.
                    content.SetKey(_framingAtlasInstanceKey);
                    // The captured atlas reference is replaced each time a new atlas instance is
                    // created, so code using _framingSkyAtlas always reaches the live one.
                    content.AddComponentReferenceCapture(158, value => _framingSkyAtlas = (SkyAtlasComponent)value);
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                }

                // This CloseElement ends the framing section. The mosaic section that follows is
                // its sibling and is not nested inside it.
                content.CloseElement();
                content.AddMarkupContent(159, "\n\n");

                // Mosaic configuration section
                content.OpenElement(160, "section");
                // The mosaic card repeats the classes of the framing card, so both sections look
                // the same. Its header row also works as a single toggle button.
                content.AddAttribute(161, "class", "rounded-xl border border-slate-200 bg-white/70 p-3 shadow-sm dark:border-slate-700 dark:bg-slate-900/40");
                content.OpenElement(162, "button");
                content.AddAttribute(163, "type", "button");
                content.AddAttribute(164, "class", "flex w-full items-center justify-between gap-3 text-left");
                // Like framing, the mosaic section folds. Its summary text is built even while
                // collapsed.
                content.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMosaicConfiguration));
                content.OpenElement(166, "div");
                content.AddAttribute(167, "class", "min-w-0");
                content.OpenElement(168, "div");
                content.AddAttribute(169, "class", "text-sm font-semibold text-gray-900 dark:text-white");
                content.AddContent(170, (string)localizer["MosaicConfiguration"]);
                content.CloseElement();
                content.AddMarkupContent(171, "\n");
                content.OpenElement(172, "div");
                content.AddAttribute(173, "class", "truncate text-xs text-gray-500 dark:text-gray-400");
                // Like the framing summary, this one is built on every render and truncated to one
                // line. min-w-0 on its parent lets it shrink so the truncation can take effect.
                content.AddContent(174, GetMosaicConfigurationSummaryText());
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(175, "\n");
                content.OpenElement(176, "span");
                content.AddAttribute(177, "class", "text-xs text-gray-500 dark:text-gray-400");
                content.AddContent(178, _showMosaicConfiguration ? "▲" : "▼");
                content.CloseElement();
                content.CloseElement();

                // Folding this section only removes its controls from the tree. _isMosaic,
                // _useCustomPanelGoals and the panel counts keep their values, and the goal
                // editors further down still follow them while the section is closed.
                if (_showMosaicConfiguration)
                {
                    content.OpenElement(179, "div");
                    content.AddAttribute(180, "class", "mt-4 flex flex-col gap-4");
                    content.OpenElement(181, "div");
                    content.AddAttribute(182, "class", "flex flex-wrap items-center gap-4");
                    content.OpenElement(183, "div");
                    content.AddAttribute(184, "class", "flex items-center gap-2");
                    content.OpenComponent<SfCheckBox<bool>>(185);
                    // The mosaic checkbox has two callbacks. CheckedChanged stores the flag, and
                    // ValueChange runs HandleMosaicToggle for any follow-up work. Logic added here
                    // should go into the handler, not the binding lambda.
                    content.AddComponentParameter(186, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, HandleMosaicToggle));
                    content.AddComponentParameter(187, "Checked", _isMosaic);
                    // SfCheckBox raises CheckedChanged and ValueChange as separate callbacks, in
                    // an order of its own. HandleMosaicToggle can take the new state from its
                    // event arguments instead of relying on _isMosaic already holding it.
                    content.AddComponentParameter(188, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => { _isMosaic = value; }));
                    content.AddComponentParameter(189, "CheckedExpression", (Expression<Func<bool>>)(() => _isMosaic));
                    content.CloseComponent();
                    content.AddMarkupContent(190, "\n");
                    content.OpenElement(191, "span");
                    content.AddAttribute(192, "class", "text-sm text-gray-700 dark:text-gray-300");
                    content.AddContent(193, (string)localizer["EnableMosaic"]);
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();

                    // Panel counts, overlap, rotator, strategy and goal ordering are shown only in
                    // mosaic mode. A single target shows just the info line in the else branch.
                    if (_isMosaic)
                    {
                        // The mosaic inputs share a grid of two columns on small screens and four
                        // columns from the sm breakpoint. At four columns, the X, Y, overlap and
                        // rotator cells fit one row. From xl, the grid is capped at 42rem wide.
                        content.OpenElement(194, "div");
                        content.AddAttribute(195, "class", "grid grid-cols-2 gap-3 sm:grid-cols-4 xl:max-w-[42rem]");

                        content.OpenElement(196, "div");
                        content.OpenElement(197, "label");
                        content.AddAttribute(198, "class", "text-xs text-gray-600 dark:text-gray-400");
                        content.AddContent(199, (string)localizer["PanelsX"]);
                        content.CloseElement();
                        content.AddMarkupContent(200, "\n");
                        content.OpenComponent<SfNumericTextBox<int>>(201);
                        // Each axis is limited to 1–12, so a mosaic has between 1 and 144 panels.
                        content.AddComponentParameter(202, "Min", 1);
                        content.AddComponentParameter(203, "Max", 12);
                        content.AddComponentParameter(204, "Step", 1);
                        content.AddComponentParameter(205, "CssClass", "w-full");
                        content.AddComponentParameter(206, "Value", _mosaicPanelsX);
                        content.AddComponentParameter(207, "ValueChanged", EventCallback.Factory.Create<int>(this, async value =>
                        {
                            _mosaicPanelsX = value;
                            // Every grid or overlap edit stores the value first and then awaits
                            // HandleMosaicConfigChange, so the handler sees the new layout.
                            await HandleMosaicConfigChange();
                        }));
                        content.AddComponentParameter(208, "ValueExpression", (Expression<Func<int>>)(() => _mosaicPanelsX));
                        content.CloseComponent();
                        content.CloseElement();
                        content.AddMarkupContent(209, "\n");

                        content.OpenElement(210, "div");
                        content.OpenElement(211, "label");
                        content.AddAttribute(212, "class", "text-xs text-gray-600 dark:text-gray-400");
                        content.AddContent(213, (string)localizer["PanelsY"]);
                        content.CloseElement();
                        content.AddMarkupContent(214, "\n");
                        // PanelsY has the same 1–12 bounds and the same store-then-handle flow as
                        // PanelsX. Both counts feed the X × Y product used for the total, the
                        // panel buttons and the order limit. For example, 2 × 5 gives ten buttons,
                        // P1 to P10.
                        content.OpenComponent<SfNumericTextBox<int>>(215);
                        content.AddComponentParameter(216, "Min", 1);
                        content.AddComponentParameter(217, "Max", 12);
                        content.AddComponentParameter(218, "Step", 1);
                        content.AddComponentParameter(219, "CssClass", "w-full");
                        content.AddComponentParameter(220, "Value", _mosaicPanelsY);
                        content.AddComponentParameter(221, "ValueChanged", EventCallback.Factory.Create<int>(this, async value =>
                        {
                            _mosaicPanelsY = value;
                            await HandleMosaicConfigChange();
                        }));
                        content.AddComponentParameter(222, "ValueExpression", (Expression<Func<int>>)(() => _mosaicPanelsY));
                        content.CloseComponent();
                        content.CloseElement();
                        content.AddMarkupContent(223, "\n");

                        content.OpenElement(224, "div");
                        content.OpenElement(225, "label");
                        content.AddAttribute(226, "class", "text-xs text-gray-600 dark:text-gray-400");
                        content.AddContent(227, (string)localizer["OverlapPercent"]);
                        content.CloseElement();
                        content.AddMarkupContent(228, "\n");
                        content.OpenComponent<SfNumericTextBox<double>>(229);
                        // Overlap runs from 0 to 80 percent in steps of 5 and is shown with one
                        // decimal.
                        content.AddComponentParameter(230, "Min", 0d);
                        content.AddComponentParameter(231, "Max", 80d);
                        content.AddComponentParameter(232, "Step", 5d);
                        content.AddComponentParameter(233, "Format", "0.0");
                        content.AddComponentParameter(234, "CssClass", "w-full");
                        // Step sets only the increment of the spin buttons and arrow keys. Because
                        // the box holds a double, a value between the 5-percent steps, such as
                        // 12.5, can still be typed and is shown as 12.5.
                        content.AddComponentParameter(235, "Value", _mosaicOverlapPercent);
                        content.AddComponentParameter(236, "ValueChanged", EventCallback.Factory.Create<double>(this, async value =>
                        {
                            _mosaicOverlapPercent = value;
                            await HandleMosaicConfigChange();
                        }));
                        content.AddComponentParameter(237, "ValueExpression", (Expression<Func<double>>)(() => _mosaicOverlapPercent));
                        content.CloseComponent();
                        content.CloseElement();
                        content.AddMarkupContent(238, "\n");

                        content.OpenElement(239, "div");
                        // items-end and pb-1 push the rotator checkbox to the bottom of its grid
                        // cell. It then lines up with the input boxes in the neighbouring cells,
                        // which sit below their labels.
                        content.AddAttribute(240, "class", "flex items-end pb-1");
                        content.OpenElement(241, "div");
                        content.AddAttribute(242, "class", "flex items-center gap-2");
                        content.OpenComponent<SfCheckBox<bool>>(243);
                        content.AddComponentParameter(244, "Checked", _mosaicUseRotator);
                        content.AddComponentParameter(245, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value =>
                        {
                            _mosaicUseRotator = value;
                            // The rotator setting only marks the preview dirty and keeps the
                            // current view. It does not go through HandleMosaicConfigChange.
                            MarkFramingPreviewDirtyKeepView();
                        }));
                        content.AddComponentParameter(246, "CheckedExpression", (Expression<Func<bool>>)(() => _mosaicUseRotator));
                        content.CloseComponent();
                        content.AddMarkupContent(247, "\n");
                        content.OpenElement(248, "span");
                        content.AddAttribute(249, "class", "text-xs text-gray-600 dark:text-gray-400");
                        content.AddContent(250, (string)localizer["UseRotator"]);
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();

                        // The total line is worked out again from the two counts on each render.
                        // It changes as soon as either box reports a new value.
                        content.OpenElement(251, "div");
                        content.AddAttribute(252, "class", "text-sm text-gray-600 dark:text-gray-400");
                        content.AddMarkupContent(253, "<i class=\"e-icons e-info\"></i>\n");
                        content.AddContent(254, (string)localizer["TotalPanels"]);
                        content.AddContent(255, ": ");
                        // The total is always X × Y. For example, 3 × 4 gives 12 panels. The panel
                        // grid and the order limit below use the same product.
                        content.AddContent(256, _mosaicPanelsX * _mosaicPanelsY);
                        // Only one of the two suffix spans is present. They use different sequence
                        // numbers, so when _useCustomPanelGoals flips, Blazor replaces one span
                        // with the other instead of editing its text.
                        if (_useCustomPanelGoals)
                        {
                            content.OpenElement(257, "span");
                            content.AddContent(258, " - ");
                            content.AddContent(259, (string)localizer["EachPanelIndividualGoals"]);
                            content.CloseElement();
                        }
                        else
                        {
                            content.OpenElement(260, "span");
                            content.AddContent(261, " - ");
                            content.AddContent(262, (string)localizer["AllPanelsInheritGoals"]);
                            content.CloseElement();
                        }
                        content.CloseElement();

                        content.OpenElement(263, "div");
                        content.AddAttribute(264, "class", "flex items-center gap-2");
                        content.OpenComponent<SfCheckBox<bool>>(265);
                        // As with the mosaic checkbox, the binding lambda stores the flag and
                        // HandleCustomPanelGoalsToggle does any further work.
                        content.AddComponentParameter(266, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, HandleCustomPanelGoalsToggle));
                        content.AddComponentParameter(267, "Checked", _useCustomPanelGoals);
                        content.AddComponentParameter(268, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => { _useCustomPanelGoals = value; }));
                        content.AddComponentParameter(269, "CheckedExpression", (Expression<Func<bool>>)(() => _useCustomPanelGoals));
                        content.CloseComponent();
                        content.AddMarkupContent(270, "\n");
                        content.OpenElement(271, "span");
                        content.AddAttribute(272, "class", "text-sm text-gray-700 dark:text-gray-300");
                        content.AddContent(273, (string)localizer["CustomPanelGoals"]);
                        content.CloseElement();
                        content.CloseElement();

                        // Shooting strategy
                        content.OpenElement(274, "div");
                        content.AddAttribute(275, "class", "rounded-xl border border-slate-200 bg-white/65 p-3 shadow-sm dark:border-slate-700 dark:bg-slate-900/35");
                        content.AddMarkupContent(276, "<h5 class=\"mb-3 text-sm font-semibold text-gray-900 dark:text-white\">Shooting Strategy</h5>\n\n");
                        content.OpenElement(277, "div");
                        content.AddAttribute(278, "class", "mb-3");
                        content.AddMarkupContent(279, "<label class=\"mb-2 block text-xs font-medium text-gray-700 dark:text-gray-300\">Strategy</label>\n");
                        content.OpenElement(280, "div");
                        content.AddAttribute(281, "class", "flex flex-col gap-2");

                        // Each option is a label that names the input's id in its for attribute
                        // and also wraps the input. A click anywhere on the option card selects
                        // its radio.
                        content.OpenElement(282, "label");
                        content.AddAttribute(283, "for", "strategy-parallel");
                        content.AddAttribute(284, "class", "am-mosaic-radio-option");
                        content.OpenElement(285, "input");
                        content.AddAttribute(286, "type", "radio");
                        content.AddAttribute(287, "id", "strategy-parallel");
                        // Both strategy inputs share the name shooting-strategy, so the browser
                        // lets at most one of them be checked at a time. The goal-ordering radios
                        // further down use a separate name and form their own group.
                        content.AddAttribute(288, "name", "shooting-strategy");
                        content.AddAttribute(289, "value", (int)MosaicShootingStrategy.Parallel);
                        // checked is a bool attribute: Blazor adds it when the comparison is true
                        // and removes it when it is false. After each render, the radio that
                        // matches _target.MosaicShootingStrategy is checked. If the strategy holds
                        // any other value, neither radio is checked.
                        content.AddAttribute(290, "checked", _target.MosaicShootingStrategy == MosaicShootingStrategy.Parallel);
                        // The strategy radios write straight into _target, with no staging copy.
                        // The choice is in effect on the target as soon as the radio changes.
                        content.AddAttribute(291, "onchange", EventCallback.Factory.Create<DomChangeEventArgs>(this, () => { _target.MosaicShootingStrategy = MosaicShootingStrategy.Parallel; }));
                        content.AddAttribute(292, "class", "am-mosaic-radio");
                        content.CloseElement();
                        content.AddMarkupContent(293, "\n");
                        content.AddMarkupContent(294, "<span class=\"am-mosaic-radio-option__content\"><strong>Parallel</strong> - Rotate through all panels (balanced progress)\n</span>");
                        content.CloseElement();
                        content.AddMarkupContent(295, "\n");

                        content.OpenElement(296, "label");
                        content.AddAttribute(297, "for", "strategy-sequential");
                        content.AddAttribute(298, "class", "am-mosaic-radio-option");
                        content.OpenElement(299, "input");
                        content.AddAttribute(300, "type", "radio");
                        content.AddAttribute(301, "id", "strategy-sequential");
                        content.AddAttribute(302, "name", "shooting-strategy");
                        content.AddAttribute(303, "value", (int)MosaicShootingStrategy.Sequential);
                        content.AddAttribute(304, "checked", _target.MosaicShootingStrategy == MosaicShootingStrategy.Sequential);
                        // Choosing Sequential also brings in the Panel Ordering dropdown on the
                        // next render, because that block tests the same property.
                        content.AddAttribute(305, "onchange", EventCallback.Factory.Create<DomChangeEventArgs>(this, () => { _target.MosaicShootingStrategy = MosaicShootingStrategy.Sequential; }));
                        content.AddAttribute(306, "class", "am-mosaic-radio");
                        content.CloseElement();
                        content.AddMarkupContent(307, "\n");
                        content.AddMarkupContent(308, "<span class=\"am-mosaic-radio-option__content\"><strong>Sequential</strong> - Complete one panel before next\n</span>");
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();

                        // Panel ordering method (only when sequential)
                        if (_target.MosaicShootingStrategy == MosaicShootingStrategy.Sequential)
                        {
                            // Switching back to Parallel hides this dropdown but leaves
                            // _target.MosaicPanelOrderingMethod unchanged. The shooting-order
                            // inputs in the panel grid test only that method, not the strategy, so
                            // they can stay visible under Parallel.
                            content.OpenElement(309, "div");
                            content.AddMarkupContent(310, "<label class=\"mb-2 block text-xs font-medium text-gray-700 dark:text-gray-300\">Panel Ordering</label>\n");
                            content.OpenComponent<SfDropDownList<MosaicPanelOrderingMethod, OrderingMethodItem>>(311);
                            // The dropdown is typed on MosaicPanelOrderingMethod. The field
                            // settings map the Text and Value members of each OrderingMethodItem,
                            // so those member names must stay as they are.
                            content.AddComponentParameter(312, "DataSource", (IEnumerable<OrderingMethodItem>)_orderingMethods);
                            content.AddComponentParameter(313, "CssClass", "w-full");
                            content.AddComponentParameter(314, "Value", _target.MosaicPanelOrderingMethod);
                            content.AddComponentParameter(315, "ValueChanged", EventCallback.Factory.Create<MosaicPanelOrderingMethod>(this, value => { _target.MosaicPanelOrderingMethod = value; }));
                            content.AddComponentParameter(316, "ValueExpression", (Expression<Func<MosaicPanelOrderingMethod>>)(() => _target.MosaicPanelOrderingMethod));
                            content.AddAttribute(317, "ChildContent", (RenderFragment)(dropDownContent =>
                            {
                                // The field settings are given as a DropDownListFieldSettings
                                // child inside the dropdown's ChildContent. This is how the
                                // dropdown receives them, not through a parameter.
                                dropDownContent.OpenComponent<DropDownListFieldSettings>(318);
                                dropDownContent.AddComponentParameter(319, "Text", "Text");
                                dropDownContent.AddComponentParameter(320, "Value", "Value");
                                dropDownContent.CloseComponent();
                            }));
                            content.CloseComponent();
                            content.AddMarkupContent(321, "\n");
                            content.OpenElement(322, "p");
                            content.AddAttribute(323, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                            // The description is looked up from the same property the dropdown is
                            // bound to, so it changes on the render that follows a new selection.
                            content.AddContent(324, GetOrderingMethodDescription(_target.MosaicPanelOrderingMethod));
                            content.CloseElement();
                            content.CloseElement();
                        }

                        // The goal-order choice is shown only while custom panel goals are on. It
                        // sits inside the mosaic branch, so it never appears for a single target.
                        if (_useCustomPanelGoals)
                        {
                            content.OpenElement(325, "div");
                            content.AddAttribute(326, "class", "mt-3");
                            content.AddMarkupContent(327, "<label class=\"mb-2 block text-xs font-medium text-gray-700 dark:text-gray-300\">Goal Execution Order</label>\n");
                            content.OpenElement(328, "div");
                            content.AddAttribute(329, "class", "flex flex-col gap-2");

                            content.OpenElement(330, "label");
                            content.AddAttribute(331, "for", "goal-order-base-first");
                            content.AddAttribute(332, "class", "am-mosaic-radio-option");
                            content.OpenElement(333, "input");
                            content.AddAttribute(334, "type", "radio");
                            content.AddAttribute(335, "id", "goal-order-base-first");
                            content.AddAttribute(336, "name", "goal-ordering");
                            content.AddAttribute(337, "value", (int)GoalOrderingMethod.BaseGoalsFirst);
                            // As with the strategy radios, checked is set only on the option whose
                            // enum value equals _target.GoalOrderingMethod. Both inputs share the
                            // name goal-ordering, so they form one group.
                            content.AddAttribute(338, "checked", _target.GoalOrderingMethod == GoalOrderingMethod.BaseGoalsFirst);
                            // Like the strategy radios, these write GoalOrderingMethod straight
                            // onto _target.
                            content.AddAttribute(339, "onchange", EventCallback.Factory.Create<DomChangeEventArgs>(this, () => { _target.GoalOrderingMethod = GoalOrderingMethod.BaseGoalsFirst; }));
                            content.AddAttribute(340, "class", "am-mosaic-radio");
                            content.CloseElement();
                            content.AddMarkupContent(341, "\n");
                            content.AddMarkupContent(342, "<span class=\"am-mosaic-radio-option__content\"><strong>Base Goals First</strong> - Shoot base goals before custom panel goals\n</span>");
                            content.CloseElement();
                            content.AddMarkupContent(343, "\n");

                            content.OpenElement(344, "label");
                            content.AddAttribute(345, "for", "goal-order-custom-first");
                            content.AddAttribute(346, "class", "am-mosaic-radio-option");
                            content.OpenElement(347, "input");
                            content.AddAttribute(348, "type", "radio");
                            content.AddAttribute(349, "id", "goal-order-custom-first");
                            content.AddAttribute(350, "name", "goal-ordering");
                            content.AddAttribute(351, "value", (int)GoalOrderingMethod.CustomGoalsFirst);
                            content.AddAttribute(352, "checked", _target.GoalOrderingMethod == GoalOrderingMethod.CustomGoalsFirst);
                            content.AddAttribute(353, "onchange", EventCallback.Factory.Create<DomChangeEventArgs>(this, () => { _target.GoalOrderingMethod = GoalOrderingMethod.CustomGoalsFirst; }));
                            content.AddAttribute(354, "class", "am-mosaic-radio");
                            content.CloseElement();
                            content.AddMarkupContent(355, "\n");
                            content.AddMarkupContent(356, "<span class=\"am-mosaic-radio-option__content\"><strong>Custom Goals First</strong> - Shoot custom panel goals before base goals\n</span>");
                            content.CloseElement();
                            content.CloseElement();
                            content.CloseElement();
                        }

                        // This closes the Shooting Strategy card. The Panel Ordering dropdown and
                        // the Goal Execution Order radios both render inside that card.
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(357, "div");
                        content.AddAttribute(358, "class", "text-sm text-gray-600 dark:text-gray-400");
                        content.AddMarkupContent(359, "<i class=\"e-icons e-info\"></i>\n");
                        content.AddContent(360, (string)localizer["SingleTargetMode"]);
                        content.CloseElement();
                    }

                    // The change warning is checked whenever the mosaic section is open, in both
                    // mosaic and single-target mode.
                    if (HasMosaicConfigChanged())
                    {
                        content.OpenElement(361, "div");
                        content.AddAttribute(362, "class", "mt-1 flex items-start gap-2 rounded-lg border border-orange-300 bg-orange-50 p-3 dark:border-orange-700 dark:bg-orange-900/20");
                        content.AddMarkupContent(363, "<div class=\"mt-0.5 flex-shrink-0\"><svg class=\"w-5 h-5 text-orange-600 dark:text-orange-400\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M8.257 3.099c.765-1.36 2.722-1.36 3.486 0l5.58 9.92c.75 1.334-.213 2.98-1.742 2.98H4.42c-1.53 0-2.493-1.646-1.743-2.98l5.58-9.92zM11 13a1 1 0 11-2 0 1 1 0 012 0zm-1-8a1 1 0 00-1 1v3a1 1 0 002 0V6a1 1 0 00-1-1z\" clip-rule=\"evenodd\"></path></svg></div>\n");
                        content.OpenElement(364, "div");
                        content.AddAttribute(365, "class", "flex-1");
                        content.OpenElement(366, "p");
                        content.AddAttribute(367, "class", "text-sm font-medium text-orange-800 dark:text-orange-200");
                        content.AddContent(368, (string)localizer["MosaicConfigChangeWarning"]);
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                    }

                    content.CloseElement();
                }

                // This closes the mosaic section. Everything after it is rendered whether or not
                // the section is expanded, and it is chosen only by _isMosaic and
                // _useCustomPanelGoals.
                content.CloseElement();

                // Custom panel goals mode
                if (_isMosaic && _useCustomPanelGoals)
                {
                    // The column itself hides overflow. Scrolling happens inside the wrappers
                    // around the All-panels and per-panel editors below, which carry
                    // overflow-y-auto.
                    content.OpenElement(369, "div");
                    content.AddAttribute(370, "class", "flex-1 flex flex-col gap-3 overflow-hidden");
                    content.OpenElement(371, "div");
                    // This heading row holds a fixed title and the Repeat box. The single-list
                    // layout further down builds a row of its own with the same shape but a
                    // different heading.
                    content.AddAttribute(372, "class", "mb-2 flex flex-wrap items-center justify-between gap-3");
                    content.OpenElement(373, "h4");
                    content.AddAttribute(374, "class", "font-medium text-gray-900 dark:text-white");
                    content.OpenElement(375, "span");
                    content.AddContent(376, (string)localizer["ImagingGoals"]);
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(377, "\n");
                    content.OpenElement(378, "div");
                    content.AddAttribute(379, "class", "inline-flex items-center gap-2 rounded-xl border border-slate-200/80 bg-white/75 px-2.5 py-1.5 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/40");
                    content.OpenElement(380, "label");
                    content.AddAttribute(381, "class", "text-xs font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    content.AddContent(382, (string)localizer["Repeat"]);
                    content.CloseElement();
                    content.AddMarkupContent(383, "\n");
                    content.OpenComponent<SfNumericTextBox<int>>(384);
                    // Repeat is limited to 1–100. This box and the one in the single-list block
                    // both store into _target.RepeatCount and both call OnRepeatCountChanged.
                    content.AddComponentParameter(385, "Min", 1);
                    content.AddComponentParameter(386, "Max", 100);
                    content.AddComponentParameter(387, "Step", 1);
                    content.AddComponentParameter(388, "ShowSpinButton", true);
                    content.AddComponentParameter(389, "CssClass", "am-repeat-input w-[74px]");
                    content.AddComponentParameter(390, "Value", _target.RepeatCount);
                    // OnRepeatCountChanged runs synchronously, right after the assignment. The
                    // goal editors below get the new value through TargetRepeatCount on the render
                    // that follows the callback.
                    content.AddComponentParameter(391, "ValueChanged", EventCallback.Factory.Create<int>(this, value =>
                    {
                        _target.RepeatCount = value;
                        OnRepeatCountChanged();
                    }));
                    content.AddComponentParameter(392, "ValueExpression", (Expression<Func<int>>)(() => _target.RepeatCount));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(393, "\n\n");

                    // Panel selection grid
                    content.OpenElement(394, "div");
                    content.AddAttribute(395, "class", "rounded-xl border border-slate-200/80 bg-white/75 p-3 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/40");
                    content.OpenElement(396, "label");
                    content.AddAttribute(397, "class", "mb-3 block text-xs font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    content.AddContent(398, (string)localizer["SelectPanelToEdit"]);
                    content.CloseElement();
                    content.AddMarkupContent(399, "\n");
                    // The All panels button and the panel cards share one wrapping row. With many
                    // panels, up to 144 at 12 × 12, the cards flow onto as many lines as the width
                    // needs.
                    content.OpenElement(400, "div");
                    content.AddAttribute(401, "class", "flex flex-wrap gap-2");

                    content.OpenElement(402, "button");
                    content.AddAttribute(403, "type", "button");
                    // The class string is worked out on every render, so the highlighted state of
                    // the All panels button follows the selection fields without separate
                    // bookkeeping.
                    content.AddAttribute(404, "class", GetAllPanelsButtonClass());
                    // Choosing "All panels" switches the lower editor to the shared base goals.
                    // Which editor shows is decided by _isAllPanelsSelected and
                    // _selectedPanelNumber.
                    content.AddAttribute(405, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectAllPanels(); }));
                    content.AddMarkupContent(406, "<i class=\"e-icons e-target\"></i> ");
                    content.AddContent(407, (string)localizer["AllPanels"]);
                    content.CloseElement();

                    // Panel numbers are 1-based and run up to X × Y. A panel number with no match
                    // in _panels still gets a select button, but no enable switch and no order
                    // input.
                    for (var i = 1; i <= _mosaicPanelsX * _mosaicPanelsY; i++)
                    {
                        // The for-loop variable is shared across iterations. Without this copy,
                        // every button's lambda would see the final value, one past the last
                        // panel.
                        var panelNum = i;
                        // The panel is looked up by PanelNumber, not by list position. The order
                        // of _panels does not have to match the grid.
                        var panel = _panels.FirstOrDefault(p => p.PanelNumber == panelNum);

                        // Cards reuse the same sequence numbers on each pass and have no key, so
                        // they are matched by position. Growing the grid from 2 × 2 to 2 × 3 keeps
                        // cards P1 to P4 and appends P5 and P6. Shrinking the grid removes cards
                        // from the end.
                        content.OpenElement(408, "div");
                        content.AddAttribute(409, "class", GetPanelSelectorCardClass(panelNum));
                        if (panel != null)
                        {
                            content.OpenComponent<SfSwitch<bool>>(410);
                            content.AddComponentParameter(411, "CssClass", "am-panel-toggle");
                            content.AddComponentParameter(412, "title", "Enable/Disable Panel");
                            content.AddComponentParameter(413, "ShowTooltip", true);
                            content.AddComponentParameter(414, "Checked", panel.IsEnabled);
                            // The enable switch writes straight onto the panel object found in
                            // this iteration. The variable is declared inside the loop, so each
                            // switch captures its own panel.
                            content.AddComponentParameter(415, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => { panel.IsEnabled = value; }));
                            content.AddComponentParameter(416, "CheckedExpression", (Expression<Func<bool>>)(() => panel.IsEnabled));
                            content.CloseComponent();
                        }
                        content.OpenElement(417, "div");
                        content.AddAttribute(418, "class", "flex items-center gap-1");
                        content.OpenElement(419, "button");
                        content.AddAttribute(420, "type", "button");
                        content.AddAttribute(421, "class", GetPanelButtonClass(panelNum));
                        content.AddAttribute(422, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SelectPanel(panelNum); }));
                        // The button label reads P followed by the number, for example P7. The
                        // newline before it is only whitespace inside the button.
                        content.AddMarkupContent(423, "\nP");
                        content.AddContent(424, panelNum);
                        content.CloseElement();

                        // Shooting order input
                        if (panel != null && _target.MosaicPanelOrderingMethod == MosaicPanelOrderingMethod.ShootingOrder)
                        {
                            // The order box is typed on int?. A panel whose ShootingOrder is null
                            // shows an empty box instead of 0, and clearing the box can report
                            // null.
                            content.OpenComponent<SfNumericTextBox<int?>>(425);
                            content.AddComponentParameter(426, "Value", panel.ShootingOrder);
                            content.AddComponentParameter(427, "Min", (int?)1);
                            // The order's upper limit is the panel count. For example, in a 2 × 3
                            // grid the orders run from 1 to 6.
                            content.AddComponentParameter(428, "Max", (int?)(_mosaicPanelsX * _mosaicPanelsY));
                            content.AddComponentParameter(429, "Format", "0");
                            content.AddComponentParameter(430, "ShowSpinButton", true);
                            content.AddComponentParameter(431, "CssClass", "am-inline-order-input");
                            content.AddComponentParameter(432, "Width", "72px");
                            content.AddComponentParameter(433, "title", "Shooting Order");
                            // The order is not two-way bound. Only the ValueChange event is wired,
                            // so the panel's ShootingOrder changes only inside
                            // HandlePanelOrderChange.
                            content.AddAttribute(434, "ChildContent", (RenderFragment)(numericContent =>
                            {
                                // This Syncfusion text box takes its events through a
                                // NumericTextBoxEvents child inside ChildContent, not through
                                // parameters on the box itself.
                                numericContent.OpenComponent<NumericTextBoxEvents<int?>>(435);
                                // The handler gets the panel object captured for this card, not
                                // its number. It also gets args.Value, which can be null when the
                                // box is emptied.
                                numericContent.AddComponentParameter(436, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.ChangeEventArgs<int?>>(this, args => { HandlePanelOrderChange(panel, args.Value); }));
                                numericContent.CloseComponent();
                            }));
                            content.CloseComponent();
                        }
                        content.CloseElement();

                        // The status tag marks the panel whose goals are being edited. It is tied
                        // to _selectedPanelNumber, not to the button's own state.
                        if (_selectedPanelNumber == panelNum)
                        {
                            content.AddMarkupContent(437, "<span class=\"am-panel-selector-status\">Editing goals</span>");
                        }
                        content.CloseElement();
                    }

                    content.CloseElement();

                    // Ordering guidance
                    if (_target.MosaicPanelOrderingMethod == MosaicPanelOrderingMethod.ShootingOrder)
                    {
                        content.AddMarkupContent(438, "<p class=\"text-xs text-gray-600 dark:text-gray-400 mt-2\"><i class=\"e-icons e-info\"></i> Enter shooting order (lower numbers shoot first)\n</p>");
                    }
                    // This closes the panel selection card. The editor chosen below sits under it
                    // in the same column.
                    content.CloseElement();

                    // All-panels selection takes priority over a single selected panel. If both
                    // are set, the base-goals editor is shown.
                    if (_isAllPanelsSelected)
                    {
                        // Base goals editor for all panels
                        content.OpenElement(439, "div");
                        content.AddAttribute(440, "class", "flex-1 overflow-y-auto");
                        content.OpenComponent<ImagingGoalsEditor>(441);
                        content.AddComponentParameter(442, "Title", (string)localizer["BaseGoalsForAllPanels"]);
                        content.AddComponentParameter(443, "EmptyMessage", (string)localizer["NoImagingGoalsDefined"]);
                        // All three goal editors in this fragment receive the same
                        // _availableTemplates list.
                        content.AddComponentParameter(444, "AvailableTemplates", _availableTemplates);
                        // TargetRepeatCount is read from _target on each render. A change in the
                        // Repeat box above reaches this editor on the next render without any
                        // extra wiring.
                        content.AddComponentParameter(445, "TargetRepeatCount", _target.RepeatCount);
                        // The shared base-goal list hides completion tracking. Progress is shown
                        // instead in the per-panel editor, which lets base-goal completion be
                        // edited.
                        content.AddComponentParameter(446, "HideCompletionTracking", true);
                        // In the All-panels view the same _editableGoals list is edited as in the
                        // single-list view, so base goals are the same data in both modes.
                        content.AddComponentParameter(447, "Goals", _editableGoals);
                        // The editor hands back a list, and this lambda replaces the field with
                        // it. After a change, _editableGoals can therefore be a different List
                        // instance from the one that was passed in.
                        content.AddComponentParameter(448, "GoalsChanged", EventCallback.Factory.Create<List<ImagingGoalsEditor.EditableImagingGoal>>(this, value => { _editableGoals = value; }));
                        content.CloseComponent();
                        content.CloseElement();
                    }
                    else if (_selectedPanelNumber.HasValue)
                    {
                        // Panel-specific goals editor
                        content.OpenElement(449, "div");
                        content.AddAttribute(450, "class", "flex-1 overflow-y-auto");
                        content.OpenComponent<ImagingGoalsEditor>(451);
                        // This editor gets two lists: _panelCustomGoals as Goals and
                        // _panelBaseGoals as BaseGoals. ShowBaseGoals makes the base list appear
                        // alongside the custom one.
                        content.AddComponentParameter(452, "Goals", _panelCustomGoals);
                        // Custom and base goals for one panel are reported through separate
                        // callbacks. Each list is handled by its own method, not by direct
                        // assignment.
                        content.AddComponentParameter(453, "GoalsChanged", EventCallback.Factory.Create<List<ImagingGoalsEditor.EditableImagingGoal>>(this, HandlePanelCustomGoalsChanged));
                        content.AddComponentParameter(454, "BaseGoals", _panelBaseGoals);
                        content.AddComponentParameter(455, "TargetRepeatCount", _target.RepeatCount);
                        content.AddComponentParameter(456, "BaseGoalsChanged", EventCallback.Factory.Create<List<ImagingGoalsEditor.EditableImagingGoal>>(this, HandlePanelBaseGoalsChanged));
                        content.AddComponentParameter(457, "ShowBaseGoals", true);
                        content.AddComponentParameter(458, "AllowBaseGoalCompletionEdit", true);
                        content.AddComponentParameter(459, "IsCustomGoalEditor", true);
                        // The localized text is a format string that must take the panel number as
                        // argument {0}.
                        content.AddComponentParameter(460, "Title", string.Format((string)localizer["EditingCustomGoalsForPanel"], _selectedPanelNumber.Value));
                        content.AddComponentParameter(461, "EmptyMessage", (string)localizer["NoPanelSpecificGoalsDefined"]);
                        content.AddComponentParameter(462, "AvailableTemplates", _availableTemplates);
                        content.AddComponentParameter(463, "AddButtonText", (string)localizer["AddPanelGoal"]);
                        // The editor is keyed by panel number. Moving to another panel builds a
                        // new editor instead of reusing one, so its internal state never carries
                        // over between panels.
                        content.SetKey($"panel-{_selectedPanelNumber.Value}");
                        content.CloseComponent();
                        content.CloseElement();
                    }
                    else
                    {
                        // No panel selected - show prompt
                        content.OpenElement(464, "div");
                        content.AddAttribute(465, "class", "text-center py-8 text-gray-500 dark:text-gray-400");
                        content.AddMarkupContent(466, "<i class=\"e-icons e-info text-4xl mb-2\"></i>\n");
                        content.OpenElement(467, "p");
                        content.AddContent(468, (string)localizer["SelectPanelToAddCustomGoals"]);
                        content.CloseElement();
                        content.CloseElement();
                    }

                    content.CloseElement();
                }

                // Single target / no custom panels mode - single goal list
                if (!_isMosaic || !_useCustomPanelGoals)
                {
                    // A mosaic without custom panel goals also lands here. With _isMosaic true and
                    // _useCustomPanelGoals false, !true || !false is true, so the single list is
                    // used and the panel grid above is not rendered.
                    content.OpenElement(469, "div");
                    content.AddAttribute(470, "class", "flex flex-col gap-3");
                    content.OpenElement(471, "div");
                    content.AddAttribute(472, "class", "flex flex-wrap items-center justify-between gap-3");
                    content.OpenElement(473, "h4");
                    content.AddAttribute(474, "class", "font-medium text-gray-900 dark:text-white");
                    content.OpenElement(475, "span");
                    // The custom-goals layout always shows the ImagingGoals text, but this heading
                    // comes from GetBaseGoalsTitle.
                    content.AddContent(476, GetBaseGoalsTitle());
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(477, "\n");
                    content.OpenElement(478, "div");
                    content.AddAttribute(479, "class", "inline-flex items-center gap-2 rounded-xl border border-slate-200/80 bg-white/75 px-2.5 py-1.5 shadow-sm dark:border-slate-700/70 dark:bg-slate-900/40");
                    content.OpenElement(480, "label");
                    content.AddAttribute(481, "class", "text-xs font-semibold uppercase tracking-[0.16em] text-gray-500 dark:text-gray-400");
                    content.AddContent(482, (string)localizer["Repeat"]);
                    content.CloseElement();
                    content.AddMarkupContent(483, "\n");
                    content.OpenComponent<SfNumericTextBox<int>>(484);
                    content.AddComponentParameter(485, "Min", 1);
                    content.AddComponentParameter(486, "Max", 100);
                    content.AddComponentParameter(487, "Step", 1);
                    content.AddComponentParameter(488, "ShowSpinButton", true);
                    content.AddComponentParameter(489, "CssClass", "am-repeat-input w-[74px]");
                    content.AddComponentParameter(490, "Value", _target.RepeatCount);
                    content.AddComponentParameter(491, "ValueChanged", EventCallback.Factory.Create<int>(this, value =>
                    {
                        _target.RepeatCount = value;
                        OnRepeatCountChanged();
                    }));
                    content.AddComponentParameter(492, "ValueExpression", (Expression<Func<int>>)(() => _target.RepeatCount));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(493, "\n");
                    // This editor does not pass HideCompletionTracking, so it keeps the editor's
                    // default for that setting. The All-panels editor, by contrast, hides
                    // completion tracking.
                    content.OpenComponent<ImagingGoalsEditor>(494);
                    // The title is empty because the heading and repeat box are rendered just
                    // above the editor.
                    content.AddComponentParameter(495, "Title", "");
                    content.AddComponentParameter(496, "EmptyMessage", (string)localizer["NoImagingGoalsDefined"]);
                    content.AddComponentParameter(497, "AvailableTemplates", _availableTemplates);
                    content.AddComponentParameter(498, "TargetRepeatCount", _target.RepeatCount);
                    content.AddComponentParameter(499, "Goals", _editableGoals);
                    content.AddComponentParameter(500, "GoalsChanged", EventCallback.Factory.Create<List<ImagingGoalsEditor.EditableImagingGoal>>(this, value => { _editableGoals = value; }));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.CloseElement();
                content.CloseElement();
            }));
            // The footer comes from RenderDialogFooter, not inline. Sequence numbers in a separate
            // fragment only need to be fixed within that fragment; the numbers here continue above
            // 501.
            dialog.AddAttribute(501, "FooterTemplate", new RenderFragment(BuildGoalsSection));
            // This closes DialogTemplates. DialogEvents below is its sibling inside the dialog's
            // ChildContent.
            dialog.CloseComponent();
            dialog.AddMarkupContent(555, "\n");
            // The dialog's events are wired through this DialogEvents child, not as SfDialog
            // parameters. Closed is the only event set here.
            dialog.OpenComponent<DialogEvents>(556);
            // Closing is seen through the dialog's Closed event. Cleanup after any kind of close
            // belongs in OnDialogClosed.
            dialog.AddComponentParameter(557, "Closed", EventCallback.Factory.Create<Syncfusion.Blazor.Popups.CloseEventArgs>(this, OnDialogClosed));
            dialog.CloseComponent();
        }));
        // The reference capture must come after all attributes of the component. It gives _dialog
        // the live SfDialog instance for show and hide calls.
        builder.AddComponentReferenceCapture(558, value => _dialog = (SfDialog)value);
        // This closes the SfDialog. The style block that follows is a sibling of the dialog in
        // this component's output, not part of the dialog content.
        builder.CloseComponent();
        // The media queries in the style block switch the framing layout at widths of 900, 1280
        // and 1536px. Every dark rule is written for both a .dark and an .e-dark ancestor, so
        // either theme marker gives the same colours.
        builder.AddMarkupContent(559, "\n\n");
        // The style block is emitted as fixed markup on every render. Its rules are global and not
        // scoped; the long selectors carrying edit-imaging-goals-dialog are what limit them to
        // this dialog.
        builder.AddMarkupContent(560, """
        <style>
            .edit-imaging-goals-dialog__framing-layout {
                display: grid;
                grid-template-columns: minmax(0, 1fr);
                gap: 1rem;
            }

            .edit-imaging-goals-dialog__framing-coordinates,
            .edit-imaging-goals-dialog__framing-pa {
                min-width: 0;
            }

            .edit-imaging-goals-dialog__framing-pa-label {
                display: block;
                min-height: 1.25rem;
                margin-bottom: 0.35rem;
                color: rgb(55 65 81);
                font-size: 0.75rem;
                font-weight: 500;
                line-height: 1.25rem;
            }

            .edit-imaging-goals-dialog__framing-coordinate-inputs {
                max-width: 100%;
                min-width: 0;
            }

            .edit-imaging-goals-dialog__framing-coordinate-row {
                display: grid;
                grid-template-columns: minmax(0, 1fr);
                gap: 0.75rem;
                align-items: end;
            }

            .edit-imaging-goals-dialog__framing-pa-row {
                display: grid;
                grid-template-columns: minmax(0, 1fr);
                gap: 0.75rem;
                align-items: center;
            }

            .edit-imaging-goals-dialog__framing-pa-input {
                display: flex;
                align-items: center;
                max-width: 7.5rem;
                min-height: 2.75rem;
            }

            .edit-imaging-goals-dialog__framing-pa-slider {
                min-width: 0;
                display: flex;
                flex-direction: column;
                justify-content: center;
            }

            .edit-imaging-goals-dialog__current-center-btn {
                width: 100%;
                justify-self: stretch;
            }

            .edit-imaging-goals-dialog__framing-pa-slider-track {
                display: flex;
                align-items: center;
                min-height: 2.75rem;
                padding-inline: 0.15rem;
            }

            @media (min-width: 900px) {
                .edit-imaging-goals-dialog__framing-pa-row {
                    grid-template-columns: minmax(7.5rem, 8.75rem) minmax(15rem, 24rem);
                    align-items: center;
                }

                .edit-imaging-goals-dialog__framing-pa-input {
                    max-width: 8.75rem;
                }

                .edit-imaging-goals-dialog__framing-pa-slider {
                    max-width: min(100%, 24rem);
                }

                .edit-imaging-goals-dialog__current-center-btn {
                    width: auto;
                    justify-self: start;
                }
            }

            @media (min-width: 1280px) {
                .edit-imaging-goals-dialog__framing-coordinate-row {
                    grid-template-columns: minmax(0, 1fr) auto;
                    gap: 0.85rem;
                    align-items: end;
                }

                .edit-imaging-goals-dialog__current-center-btn {
                    align-self: end;
                    white-space: nowrap;
                }

                .edit-imaging-goals-dialog__framing-layout {
                    grid-template-columns: minmax(0, 1.45fr) minmax(18rem, 0.9fr);
                    align-items: start;
                }
            }

            @media (min-width: 1536px) {
                .edit-imaging-goals-dialog__framing-coordinate-inputs > div {
                    gap: 0.85rem;
                    width: fit-content;
                    max-width: 100%;
                }

                .edit-imaging-goals-dialog__current-center-btn {
                    justify-self: end;
                }
            }

            .am-pa-slider.e-slider-container {
                padding-inline: 0.1rem;
                background: transparent !important;
                border: 0 !important;
                box-shadow: none !important;
                outline: 0 !important;
            }

            .am-pa-slider .e-slider-track-container,
            .am-pa-slider .e-slider-horizontal,
            .am-pa-slider .e-h-slider {
                background: transparent !important;
                border: 0 !important;
                box-shadow: none !important;
                min-height: 1rem;
                outline: 0 !important;
            }

            .am-pa-slider .e-slider-track {
                height: 0.4rem;
                border-radius: 9999px;
                background: rgba(148, 163, 184, 0.26);
            }

            .am-pa-slider .e-range {
                height: 0.4rem;
                border-radius: 9999px;
                background: linear-gradient(90deg, rgba(56, 189, 248, 0.9), rgba(37, 99, 235, 0.95));
            }

            .am-pa-slider .e-handle,
            .am-pa-slider .e-handle.e-handle-first,
            .am-pa-slider .e-handle.e-handle-second {
                width: 0.95rem;
                height: 0.95rem;
                margin-top: -0.2rem;
                border: 2px solid rgba(59, 130, 246, 0.24);
                background: #f8fafc;
                box-shadow: 0 6px 16px rgba(15, 23, 42, 0.16);
            }

            .am-pa-slider .e-slider-button,
            .am-pa-slider .e-slider-button::before,
            .am-pa-slider .e-slider-button::after,
            .am-pa-slider .e-handle::before,
            .am-pa-slider .e-handle::after {
                box-shadow: none !important;
                border: 0 !important;
            }

            .am-pa-slider-labels {
                display: grid;
                grid-template-columns: repeat(5, minmax(0, 1fr));
                align-items: center;
                color: rgb(100 116 139);
                font-size: 0.75rem;
                font-weight: 600;
            }

            .am-pa-slider-labels span:nth-child(1) {
                text-align: left;
            }

            .am-pa-slider-labels span:nth-child(2),
            .am-pa-slider-labels span:nth-child(3),
            .am-pa-slider-labels span:nth-child(4) {
                text-align: center;
            }

            .am-pa-slider-labels span:nth-child(5) {
                text-align: right;
            }

            .am-repeat-input .e-input-group,
            .am-repeat-input.e-control-wrapper,
            .am-inline-order-input .e-input-group,
            .am-inline-order-input.e-control-wrapper {
                border-radius: 0.8rem;
            }

            .am-repeat-input input,
            .am-inline-order-input input {
                text-align: center;
                font-weight: 600;
            }

            .am-repeat-input .e-spin-up,
            .am-repeat-input .e-spin-down,
            .am-inline-order-input .e-spin-up,
            .am-inline-order-input .e-spin-down {
                color: rgb(99 102 241) !important;
            }

            .am-panel-selector-card {
                display: flex;
                flex-direction: column;
                align-items: center;
                gap: 0.55rem;
                border: 1px solid rgba(226, 232, 240, 0.78);
                border-radius: 1rem;
                background: rgba(255, 255, 255, 0.82);
                padding: 0.7rem 0.65rem;
                box-shadow: 0 10px 24px rgba(15, 23, 42, 0.06);
            }

            .am-panel-selector-card--selected {
                border-color: rgba(99, 102, 241, 0.46);
                background: linear-gradient(180deg, rgba(238, 242, 255, 0.98) 0%, rgba(224, 231, 255, 0.92) 100%);
                box-shadow: 0 14px 30px rgba(79, 70, 229, 0.16);
                transform: translateY(-1px);
            }

            .am-panel-selector-button {
                min-height: 2.65rem;
                min-width: 4.2rem;
                padding-inline: 0.95rem;
                border-radius: 0.95rem;
            }

            .am-panel-selector-button--all {
                min-width: 8.5rem;
            }

            .edit-imaging-goals-dialog .am-panel-selector-button {
                border: 1px solid rgba(148, 163, 184, 0.28);
                background: rgba(248, 250, 252, 0.9);
                color: rgb(30 41 59);
                box-shadow: inset 0 1px 0 rgba(255, 255, 255, 0.45);
            }

            .edit-imaging-goals-dialog .am-panel-selector-button:hover {
                border-color: rgba(99, 102, 241, 0.36);
                background: rgba(238, 242, 255, 0.92);
            }

            .edit-imaging-goals-dialog .am-panel-selector-button.am-action-btn--primary,
            .edit-imaging-goals-dialog .am-panel-selector-button.am-action-btn--active {
                color: rgb(248 250 252);
                border-color: rgba(99, 102, 241, 0.5);
                box-shadow: 0 10px 24px rgba(79, 70, 229, 0.2);
            }

            .am-panel-selector-status {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                min-height: 1.3rem;
                padding: 0.05rem 0.5rem;
                border-radius: 999px;
                background: rgba(79, 70, 229, 0.14);
                color: rgb(67 56 202);
                font-size: 0.66rem;
                font-weight: 700;
                letter-spacing: 0.08em;
                text-transform: uppercase;
            }

            .am-mosaic-radio-option {
                display: flex;
                align-items: center;
                gap: 0.75rem;
                cursor: pointer;
                border: 1px solid rgba(226, 232, 240, 0.82);
                border-radius: 1rem;
                background: rgba(248, 250, 252, 0.86);
                padding: 0.8rem 0.9rem;
                transition: border-color 120ms ease, background 120ms ease, transform 120ms ease;
            }

            .am-mosaic-radio-option:hover {
                border-color: rgba(99, 102, 241, 0.34);
                background: rgba(238, 242, 255, 0.74);
                transform: translateY(-1px);
            }

            .am-mosaic-radio-option__content {
                color: rgb(71 85 105);
                font-size: 0.875rem;
                line-height: 1.35;
            }

            .am-mosaic-radio-option__content strong {
                color: rgb(15 23 42);
            }

            .am-mosaic-radio {
                width: 1rem;
                height: 1rem;
                accent-color: rgb(99 102 241);
                flex-shrink: 0;
            }

            .am-panel-toggle.e-switch-wrapper {
                transform: scale(0.92);
            }

            .dark .am-pa-slider .e-slider-track,
            .e-dark .am-pa-slider .e-slider-track {
                background: rgba(51, 65, 85, 0.85);
            }

            .dark .edit-imaging-goals-dialog__framing-pa-label,
            .e-dark .edit-imaging-goals-dialog__framing-pa-label {
                color: rgb(209 213 219);
            }

            .dark .am-pa-slider .e-handle,
            .dark .am-pa-slider .e-handle.e-handle-first,
            .dark .am-pa-slider .e-handle.e-handle-second,
            .e-dark .am-pa-slider .e-handle,
            .e-dark .am-pa-slider .e-handle.e-handle-first,
            .e-dark .am-pa-slider .e-handle.e-handle-second {
                border-color: rgba(125, 211, 252, 0.35);
                background: rgb(226 232 240);
            }

            .dark .am-pa-slider-labels,
            .e-dark .am-pa-slider-labels {
                color: rgb(148 163 184);
            }

            .dark .am-panel-selector-card,
            .e-dark .am-panel-selector-card {
                border-color: rgba(71, 85, 105, 0.72);
                background: rgba(15, 23, 42, 0.78);
                box-shadow: 0 14px 28px rgba(2, 6, 23, 0.22);
            }

            .dark .am-panel-selector-card--selected,
            .e-dark .am-panel-selector-card--selected {
                border-color: rgba(129, 140, 248, 0.58);
                background: linear-gradient(180deg, rgba(49, 46, 129, 0.34) 0%, rgba(30, 41, 59, 0.96) 100%);
                box-shadow: 0 16px 30px rgba(49, 46, 129, 0.3);
            }

            .dark .edit-imaging-goals-dialog .am-panel-selector-button,
            .e-dark .edit-imaging-goals-dialog .am-panel-selector-button {
                border-color: rgba(100, 116, 139, 0.72);
                background: rgba(15, 23, 42, 0.92);
                color: rgb(226 232 240);
                box-shadow: inset 0 1px 0 rgba(148, 163, 184, 0.08);
            }

            .dark .edit-imaging-goals-dialog .am-panel-selector-button:hover,
            .e-dark .edit-imaging-goals-dialog .am-panel-selector-button:hover {
                border-color: rgba(129, 140, 248, 0.52);
                background: rgba(30, 41, 59, 0.96);
            }

            .dark .edit-imaging-goals-dialog .am-panel-selector-button.am-action-btn--primary,
            .dark .edit-imaging-goals-dialog .am-panel-selector-button.am-action-btn--active,
            .e-dark .edit-imaging-goals-dialog .am-panel-selector-button.am-action-btn--primary,
            .e-dark .edit-imaging-goals-dialog .am-panel-selector-button.am-action-btn--active {
                color: rgb(248 250 252);
                border-color: rgba(129, 140, 248, 0.58);
                box-shadow: 0 14px 28px rgba(49, 46, 129, 0.28);
            }

            .dark .am-panel-selector-status,
            .e-dark .am-panel-selector-status {
                background: rgba(129, 140, 248, 0.18);
                color: rgb(199 210 254);
            }

            .dark .am-mosaic-radio-option,
            .e-dark .am-mosaic-radio-option {
                border-color: rgba(71, 85, 105, 0.72);
                background: rgba(15, 23, 42, 0.72);
            }

            .dark .am-mosaic-radio-option:hover,
            .e-dark .am-mosaic-radio-option:hover {
                border-color: rgba(129, 140, 248, 0.46);
                background: rgba(49, 46, 129, 0.22);
            }

            .dark .am-mosaic-radio-option__content,
            .e-dark .am-mosaic-radio-option__content {
                color: rgb(203 213 225);
            }

            .dark .am-mosaic-radio-option__content strong,
            .e-dark .am-mosaic-radio-option__content strong {
                color: rgb(248 250 252);
            }
        </style>
        """);
    }
}
