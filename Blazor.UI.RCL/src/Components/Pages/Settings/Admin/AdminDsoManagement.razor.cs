/*
 * Renders an admin-only page for searching, creating, editing and deleting deep-sky objects. The
 * page uses Syncfusion components and builds its render tree by hand. Each action follows the same
 * path: a button or key press runs a handler, the handler calls the search or DSO API service, and
 * it writes shared fields that the next render reads. Those fields are the result list, the edit
 * model, the dialog flags, the busy flags and the status message. The grid's Edit and Delete
 * buttons start the two dialog flows, and a successful save or delete reruns the current search so
 * the grid shows the change. Every failure is caught, logged and shown as a red status line rather
 * than thrown to the caller.
 */
using System.Linq.Expressions;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.DSO;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin;

/// <summary>
/// Admin page for DSO management - CRUD operations
/// </summary>
[Authorize(Roles = "Admin")]
[Route("/admin/dso")]
public class AdminDsoManagement : ApplicationComponentBase
{
    /// <summary>
    /// Shared Tailwind classes for every form label; it is inserted into raw markup strings in the
    /// search bar and in each edit-dialog field.
    /// </summary>
    private const string LabelClass = "text-sm font-medium text-gray-700 dark:text-gray-300 mb-1 block";

    [Inject]
    private ILogger<AdminDsoManagement> Logger { get; set; }

    [Inject]
    private IStringLocalizer<AppRes> Localizer { get; set; }

    [Inject]
    private IDeepSkyObjectSearchApiService SearchService { get; set; }

    [Inject]
    private IDeepSkyObjectApiService DsoService { get; set; }

    #region Editable properties

    [Inject]
    private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

    /// <summary>
    /// Bound two-way to the search box and read by SearchDso; a save or delete refreshes the grid
    /// only when this is not blank.
    /// </summary>
    private string _searchQuery = "";
    /// <summary>
    /// True while a search request is in flight; it disables the Search button, swaps its label,
    /// and suppresses the "no results" notice.
    /// </summary>
    private bool _isSearching;
    /// <summary>
    /// Set once the first non-blank search starts and never cleared, so the "no results" notice can
    /// appear only after a real search.
    /// </summary>
    private bool _searchPerformed;
    /// <summary>
    /// Null until the first successful search; a failed search leaves the previous list in place,
    /// and a null API result becomes an empty list.
    /// </summary>
    private List<DeepSkyObjectSearchResultDto> _searchResults;

    // Edit dialog
    private bool _showEditDialog;
    /// <summary>
    /// Chooses between update and create in SaveDso and picks the dialog header text; EditDso sets
    /// it true and ShowCreateDialog sets it false.
    /// </summary>
    private bool _isEditing;
    private bool _isSaving;
    /// <summary>
    /// Id of the object being edited; null in create mode, and SaveDso updates only when it has a
    /// value and _isEditing is true.
    /// </summary>
    private Guid? _editingId;
    /// <summary>
    /// Bound field by field to the edit dialog inputs; ShowCreateDialog, EditDso and
    /// CloseEditDialog replace it with a new instance, so no values carry over between openings.
    /// </summary>
    private DeepSkyObjectCreateUpdateDto _editModel = new();

    // Delete dialog
    private bool _showDeleteDialog;
    /// <summary>
    /// Target of DeleteDso, set by ConfirmDelete; cancelling the dialog hides it but keeps the
    /// stored id.
    /// </summary>
    private Guid _deleteId = Guid.Empty;
    /// <summary>
    /// Shown in bold in the confirmation text and in the success message after deletion.
    /// </summary>
    private string _deleteIdentifier = "";
    private bool _isDeleting;

    // Status message
    private string _statusMessage;
    /// <summary>
    /// Picks red or green styling for the status message; every code path that sets a message also
    /// sets this flag, except the refresh after save or delete, which relies on the value already
    /// set.
    /// </summary>
    private bool _isError;

    #endregion

    /// <summary>
    /// Builds the page layout: the header with an Add button, the search bar, then either the
    /// results grid or a "not found" notice, the status line, and finally two modal dialogs. The
    /// dialogs sit outside the main div and are always present; their Visible flags decide whether
    /// they show. Sequence numbers are fixed per call site so Blazor can diff successive renders,
    /// and each must stay constant when the code is edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4");

        // Header with add button
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center justify-between mb-4");
        builder.AddMarkupContent(4, "<h2 class=\"text-xl font-bold text-gray-800 dark:text-gray-200\">DSO Management</h2>");
        builder.OpenComponent<SfButton>(5);
        builder.AddComponentParameter(6, "CssClass", "e-primary");
        // EventCallback created with this as receiver, so the page re-renders after
        // ShowCreateDialog sets _showEditDialog.
        builder.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateDialog));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(9, "<i class=\"e-icons e-plus mr-1\"></i> Add DSO")));
        builder.CloseComponent();
        builder.CloseElement();

        // Search bar
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "bg-white dark:bg-gray-800 rounded-lg border border-gray-200 dark:border-gray-700 p-4 mb-4");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex gap-4 items-end");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex-1");
        builder.AddMarkupContent(17, $"<label class=\"{LabelClass}\">Search DSO</label>");
        builder.OpenComponent<SfTextBox>(18);
        builder.AddComponentParameter(19, "Placeholder", "Search by identifier or name (e.g., M45, Pleiades)...");
        builder.AddComponentParameter(20, "CssClass", "e-outline");
        builder.AddComponentParameter(21, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyPress));
        // Value, ValueChanged and ValueExpression together form a two-way binding: the box shows
        // _searchQuery and every change is written back to it.
        builder.AddComponentParameter(22, "Value", _searchQuery);
        builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _searchQuery = value));
        builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => _searchQuery));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<SfButton>(26);
        builder.AddComponentParameter(27, "CssClass", "e-primary");
        builder.AddComponentParameter(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchDso));
        // Prevents a second search from starting while one is running; the label below switches to
        // "Searching..." for the same period.
        builder.AddComponentParameter(29, "Disabled", _isSearching);
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(content =>
        {
            if (_isSearching)
            {
                content.AddMarkupContent(31, "<span>Searching...</span>");
                return;
            }
            content.AddMarkupContent(32, "<i class=\"e-icons e-search mr-1\"></i>\r\n                    ");
            content.AddMarkupContent(33, "<span>Search</span>");
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Results
        if (_searchResults != null && _searchResults.Any())
        {
            // Results are shown only for a non-empty list; an empty list after a search falls
            // through to the yellow notice in the else-if branch.
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "bg-white dark:bg-gray-800 rounded-lg border border-gray-200 dark:border-gray-700 overflow-hidden");
            // The grid pages locally over the fetched list at 20 rows per page; with the 100-row
            // search request that is at most five pages per search.
            builder.OpenComponent<SfGrid<DeepSkyObjectSearchResultDto>>(36);
            builder.AddComponentParameter(37, "DataSource", _searchResults);
            builder.AddComponentParameter(38, "AllowPaging", true);
            builder.AddComponentParameter(39, "AllowSorting", true);
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<GridPageSettings>(41);
                grid.AddComponentParameter(42, "PageSize", 20);
                grid.CloseComponent();

                grid.OpenComponent<GridColumns>(44);
                grid.AddAttribute(45, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(46);
                    columns.AddComponentParameter(47, "HeaderText", "Identifier");
                    columns.AddComponentParameter(48, "Width", "120");
                    // Syncfusion passes each row to the template as an object, so the cell casts
                    // it back; a failed cast or a missing Object renders an empty cell instead of
                    // throwing.
                    columns.AddAttribute(49, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = context as DeepSkyObjectSearchResultDto;
                        cell.AddContent(50, item?.Object?.Identifier);
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(52);
                    columns.AddComponentParameter(53, "HeaderText", "Primary Name");
                    columns.AddComponentParameter(54, "Width", "150");
                    columns.AddAttribute(55, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = context as DeepSkyObjectSearchResultDto;
                        cell.AddContent(56, item?.Object?.PrimaryName);
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(58);
                    columns.AddComponentParameter(59, "HeaderText", "Const");
                    columns.AddComponentParameter(60, "Width", "80");
                    columns.AddAttribute(61, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = context as DeepSkyObjectSearchResultDto;
                        cell.AddContent(62, item?.Object?.Constellation);
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(64);
                    columns.AddComponentParameter(65, "HeaderText", "RA");
                    columns.AddComponentParameter(66, "Width", "100");
                    columns.AddAttribute(67, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = context as DeepSkyObjectSearchResultDto;
                        // Formats right ascension in hours with four decimals, e.g. 3.7914 renders
                        // as "3.7914h"; a null value leaves just "h".
                        cell.AddContent(68, $"{item?.Object?.RightAscension:F4}h");
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(70);
                    columns.AddComponentParameter(71, "HeaderText", "Dec");
                    columns.AddComponentParameter(72, "Width", "100");
                    columns.AddAttribute(73, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        // Lifted comparison: a null declination is not >= 0, so no sign is added.
                        // Examples: 24.1167 renders as "+24.1167°", and -5.39 renders as
                        // "-5.3900°", where the minus comes from the number format itself.
                        var declination = (context as DeepSkyObjectSearchResultDto)?.Object?.Declination;
                        cell.AddContent(74, $"{(declination >= 0 ? "+" : "")}{declination:F4}°");
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(76);
                    columns.AddComponentParameter(77, "HeaderText", "Mag");
                    columns.AddComponentParameter(78, "Width", "80");
                    columns.AddAttribute(79, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var item = context as DeepSkyObjectSearchResultDto;
                        cell.AddContent(80, $"{item?.Object?.MagnitudeV:F1}");
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(82);
                    columns.AddComponentParameter(83, "HeaderText", "Size");
                    columns.AddComponentParameter(84, "Width", "100");
                    columns.AddAttribute(85, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        // The cell stays blank when no maximum size is stored, rather than showing
                        // a bare apostrophe; for example 110 renders as "110.0'".
                        var size = (context as DeepSkyObjectSearchResultDto)?.Object?.SizeMaxArcmin;
                        if (size.HasValue)
                        {
                            cell.AddContent(86, $"{size:F1}'");
                        }
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(88);
                    columns.AddComponentParameter(89, "HeaderText", "Actions");
                    columns.AddComponentParameter(90, "Width", "150");
                    columns.AddAttribute(91, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        // The row's DSO is captured by both button lambdas below, so clicking
                        // passes that row's id and identifier to EditDso or ConfirmDelete.
                        var dso = (context as DeepSkyObjectSearchResultDto)?.Object;
                        cell.OpenElement(92, "div");
                        cell.AddAttribute(93, "class", "flex gap-2");
                        cell.OpenComponent<SfButton>(94);
                        cell.AddComponentParameter(95, "CssClass", "e-small e-outline");
                        cell.AddComponentParameter(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDso(dso.Id)));
                        cell.AddAttribute(97, "ChildContent", (RenderFragment)(label => label.AddContent(98, "Edit")));
                        cell.CloseComponent();
                        // The whitespace markup between the two buttons produces a text gap in the
                        // rendered HTML.
                        cell.AddMarkupContent(99, "\r\n                                    ");
                        cell.OpenComponent<SfButton>(100);
                        cell.AddComponentParameter(101, "CssClass", "e-small e-danger e-outline");
                        cell.AddComponentParameter(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDelete(dso.Id, dso.Identifier)));
                        cell.AddAttribute(103, "ChildContent", (RenderFragment)(label => label.AddContent(104, "Delete")));
                        cell.CloseComponent();
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_searchPerformed && !_isSearching)
        {
            // Shown only after a search has run and finished with no rows; if a search fails
            // before any list exists, this appears next to the red error message.
            builder.AddMarkupContent(105, "<div class=\"bg-yellow-50 dark:bg-yellow-900/30 border border-yellow-200 dark:border-yellow-700 rounded-lg p-4 text-yellow-800 dark:text-yellow-200\">\r\n            No DSOs found matching your search criteria.\r\n        </div>");
        }

        // Status message
        if (!string.IsNullOrEmpty(_statusMessage))
        {
            builder.OpenElement(106, "div");
            // The error flag selects the red or green class set; the base spacing and rounding
            // classes apply in both cases.
            builder.AddAttribute(107, "class", "mt-4 p-3 rounded-lg " + (_isError
                ? "bg-red-50 dark:bg-red-900/30 text-red-700 dark:text-red-300 border border-red-200 dark:border-red-700"
                : "bg-green-50 dark:bg-green-900/30 text-green-700 dark:text-green-300 border border-green-200 dark:border-green-700"));
            // AddContent writes the message as text, so exception messages containing angle
            // brackets are encoded rather than parsed as markup.
            builder.AddContent(108, _statusMessage);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Edit dialog
        builder.OpenComponent<SfDialog>(110);
        builder.AddComponentParameter(111, "Width", "600px");
        builder.AddComponentParameter(112, "IsModal", true);
        builder.AddComponentParameter(113, "ShowCloseIcon", true);
        // Visible and VisibleChanged bind the dialog to _showEditDialog, so closing it with the
        // close icon clears the flag. Unlike Cancel, that route does not reset _editModel, but
        // both open paths replace the model anyway.
        builder.AddComponentParameter(114, "Visible", _showEditDialog);
        builder.AddComponentParameter(115, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showEditDialog = value));
        builder.AddAttribute(116, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(117);
            dialog.AddAttribute(118, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(119, "span");
                header.AddAttribute(120, "class", "font-semibold");
                // The header is re-evaluated on each render, so it follows _isEditing as soon as
                // EditDso or ShowCreateDialog sets it.
                header.AddContent(121, _isEditing ? "Edit DSO" : "Create New DSO");
                header.CloseElement();
            }));
            dialog.AddAttribute(122, "Content", (RenderFragment)(form =>
            {
                form.OpenElement(123, "div");
                form.AddAttribute(124, "class", "space-y-4 p-2");

                form.OpenElement(125, "div");
                form.AddAttribute(126, "class", "grid grid-cols-2 gap-4");
                form.OpenElement(127, "div");
                form.AddMarkupContent(128, $"<label class=\"{LabelClass}\">Identifier *</label>");
                form.OpenComponent<SfTextBox>(129);
                form.AddComponentParameter(130, "Placeholder", "e.g., M45, NGC1234");
                form.AddComponentParameter(131, "CssClass", "e-outline");
                // Each input binds straight to a property of the current _editModel instance;
                // edits are held in memory until SaveDso sends the whole model.
                form.AddComponentParameter(132, "Value", _editModel.Identifier);
                form.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editModel.Identifier = value));
                form.AddComponentParameter(134, "ValueExpression", (Expression<Func<string>>)(() => _editModel.Identifier));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(136, "div");
                form.AddMarkupContent(137, $"<label class=\"{LabelClass}\">Constellation</label>");
                form.OpenComponent<SfTextBox>(138);
                form.AddComponentParameter(139, "Placeholder", "e.g., Tau, Ori");
                form.AddComponentParameter(140, "CssClass", "e-outline");
                form.AddComponentParameter(141, "Value", _editModel.Constellation);
                form.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editModel.Constellation = value));
                form.AddComponentParameter(143, "ValueExpression", (Expression<Func<string>>)(() => _editModel.Constellation));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(145, "div");
                form.AddAttribute(146, "class", "grid grid-cols-2 gap-4");
                form.OpenElement(147, "div");
                form.AddMarkupContent(148, $"<label class=\"{LabelClass}\">Right Ascension (hours) *</label>");
                // Right ascension is limited to 0–24 hours in steps of 0.0001 and shown with four
                // decimals; the 0d and 24d literals keep the boxed values of type double to match
                // the component's type argument.
                form.OpenComponent<SfNumericTextBox<double>>(149);
                form.AddComponentParameter(150, "Min", 0d);
                form.AddComponentParameter(151, "Max", 24d);
                form.AddComponentParameter(152, "Step", 0.0001);
                form.AddComponentParameter(153, "Format", "N4");
                form.AddComponentParameter(154, "CssClass", "e-outline");
                form.AddComponentParameter(155, "Value", _editModel.RightAscension);
                form.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<double>(this, value => _editModel.RightAscension = value));
                form.AddComponentParameter(157, "ValueExpression", (Expression<Func<double>>)(() => _editModel.RightAscension));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(159, "div");
                form.AddMarkupContent(160, $"<label class=\"{LabelClass}\">Declination (degrees) *</label>");
                // Declination is limited to -90 to +90 degrees, matching the sign handling in the
                // grid's Dec column.
                form.OpenComponent<SfNumericTextBox<double>>(161);
                form.AddComponentParameter(162, "Min", -90d);
                form.AddComponentParameter(163, "Max", 90d);
                form.AddComponentParameter(164, "Step", 0.0001);
                form.AddComponentParameter(165, "Format", "N4");
                form.AddComponentParameter(166, "CssClass", "e-outline");
                form.AddComponentParameter(167, "Value", _editModel.Declination);
                form.AddComponentParameter(168, "ValueChanged", EventCallback.Factory.Create<double>(this, value => _editModel.Declination = value));
                form.AddComponentParameter(169, "ValueExpression", (Expression<Func<double>>)(() => _editModel.Declination));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(171, "div");
                form.AddAttribute(172, "class", "grid grid-cols-3 gap-4");
                form.OpenElement(173, "div");
                form.AddMarkupContent(174, $"<label class=\"{LabelClass}\">Magnitude V</label>");
                // Magnitude is nullable, so the box can be left empty. Its limits and step are
                // cast to double? so the parameter types match SfNumericTextBox<double?>; the
                // allowed range is -30 to 30 in 0.1 steps.
                form.OpenComponent<SfNumericTextBox<double?>>(175);
                form.AddComponentParameter(176, "Min", (double?)-30);
                form.AddComponentParameter(177, "Max", (double?)30);
                form.AddComponentParameter(178, "Step", (double?)0.1);
                form.AddComponentParameter(179, "Format", "N1");
                form.AddComponentParameter(180, "CssClass", "e-outline");
                form.AddComponentParameter(181, "Value", _editModel.MagnitudeV);
                form.AddComponentParameter(182, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => _editModel.MagnitudeV = value));
                form.AddComponentParameter(183, "ValueExpression", (Expression<Func<double?>>)(() => _editModel.MagnitudeV));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(185, "div");
                form.AddMarkupContent(186, $"<label class=\"{LabelClass}\">Size Max (')</label>");
                // Both size fields have a lower bound of 0 and no upper bound; nothing checks that
                // the minimum size is at most the maximum.
                form.OpenComponent<SfNumericTextBox<double?>>(187);
                form.AddComponentParameter(188, "Min", (double?)0);
                form.AddComponentParameter(189, "Step", (double?)0.1);
                form.AddComponentParameter(190, "Format", "N1");
                form.AddComponentParameter(191, "CssClass", "e-outline");
                form.AddComponentParameter(192, "Value", _editModel.SizeMaxArcmin);
                form.AddComponentParameter(193, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => _editModel.SizeMaxArcmin = value));
                form.AddComponentParameter(194, "ValueExpression", (Expression<Func<double?>>)(() => _editModel.SizeMaxArcmin));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(196, "div");
                form.AddMarkupContent(197, $"<label class=\"{LabelClass}\">Size Min (')</label>");
                form.OpenComponent<SfNumericTextBox<double?>>(198);
                form.AddComponentParameter(199, "Min", (double?)0);
                form.AddComponentParameter(200, "Step", (double?)0.1);
                form.AddComponentParameter(201, "Format", "N1");
                form.AddComponentParameter(202, "CssClass", "e-outline");
                form.AddComponentParameter(203, "Value", _editModel.SizeMinArcmin);
                form.AddComponentParameter(204, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => _editModel.SizeMinArcmin = value));
                form.AddComponentParameter(205, "ValueExpression", (Expression<Func<double?>>)(() => _editModel.SizeMinArcmin));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(207, "div");
                form.AddAttribute(208, "class", "grid grid-cols-2 gap-4");
                form.OpenElement(209, "div");
                form.AddMarkupContent(210, $"<label class=\"{LabelClass}\">Distance (ly)</label>");
                // Distance has only a lower bound of 0 and no format or step, so the component's
                // default display applies.
                form.OpenComponent<SfNumericTextBox<double?>>(211);
                form.AddComponentParameter(212, "Min", (double?)0);
                form.AddComponentParameter(213, "CssClass", "e-outline");
                form.AddComponentParameter(214, "Value", _editModel.Distance);
                form.AddComponentParameter(215, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => _editModel.Distance = value));
                form.AddComponentParameter(216, "ValueExpression", (Expression<Func<double?>>)(() => _editModel.Distance));
                form.CloseComponent();
                form.CloseElement();
                form.OpenElement(218, "div");
                form.AddMarkupContent(219, $"<label class=\"{LabelClass}\">Position Angle (°)</label>");
                // Position angle is limited to 0–360 degrees and may be left empty.
                form.OpenComponent<SfNumericTextBox<double?>>(220);
                form.AddComponentParameter(221, "Min", (double?)0);
                form.AddComponentParameter(222, "Max", (double?)360);
                form.AddComponentParameter(223, "CssClass", "e-outline");
                form.AddComponentParameter(224, "Value", _editModel.PositionAngle);
                form.AddComponentParameter(225, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => _editModel.PositionAngle = value));
                form.AddComponentParameter(226, "ValueExpression", (Expression<Func<double?>>)(() => _editModel.PositionAngle));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(228, "div");
                // Sent as one comma-separated string; EditDso fills it from the loaded object's
                // NameList, and the service receives it as typed.
                form.AddMarkupContent(229, $"<label class=\"{LabelClass}\">Alternative Names (comma-separated)</label>");
                form.OpenComponent<SfTextBox>(230);
                form.AddComponentParameter(231, "Placeholder", "e.g., Pleiades, Seven Sisters, Subaru");
                form.AddComponentParameter(232, "CssClass", "e-outline");
                form.AddComponentParameter(233, "Value", _editModel.AlternativeNames);
                form.AddComponentParameter(234, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editModel.AlternativeNames = value));
                form.AddComponentParameter(235, "ValueExpression", (Expression<Func<string>>)(() => _editModel.AlternativeNames));
                form.CloseComponent();
                form.CloseElement();

                form.OpenElement(237, "div");
                form.AddMarkupContent(238, $"<label class=\"{LabelClass}\">Notes</label>");
                form.OpenComponent<SfTextBox>(239);
                form.AddComponentParameter(240, "Placeholder", "Additional notes...");
                form.AddComponentParameter(241, "CssClass", "e-outline");
                form.AddComponentParameter(242, "Multiline", true);
                form.AddComponentParameter(243, "Value", _editModel.Notes);
                form.AddComponentParameter(244, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editModel.Notes = value));
                form.AddComponentParameter(245, "ValueExpression", (Expression<Func<string>>)(() => _editModel.Notes));
                form.CloseComponent();
                form.CloseElement();

                form.CloseElement();
            }));
            dialog.AddAttribute(246, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenElement(247, "div");
                footer.AddAttribute(248, "class", "flex justify-end gap-2");
                footer.OpenComponent<SfButton>(249);
                footer.AddComponentParameter(250, "CssClass", "e-outline");
                // Cancel hides the dialog and also resets the edit model, unlike closing it with
                // the close icon.
                footer.AddComponentParameter(251, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditDialog));
                footer.AddAttribute(252, "ChildContent", (RenderFragment)(label => label.AddContent(253, "Cancel")));
                footer.CloseComponent();
                footer.AddMarkupContent(254, "\r\n                ");
                footer.OpenComponent<SfButton>(255);
                footer.AddComponentParameter(256, "CssClass", "e-primary");
                // Save stays disabled while _isSaving is true, so double clicks cannot send two
                // create or update calls.
                footer.AddComponentParameter(257, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDso));
                footer.AddComponentParameter(258, "Disabled", _isSaving);
                footer.AddAttribute(259, "ChildContent", (RenderFragment)(label => label.AddContent(260, _isSaving ? "Saving..." : "Save")));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();

        // Delete confirmation dialog
        builder.OpenComponent<SfDialog>(262);
        builder.AddComponentParameter(263, "Width", "400px");
        builder.AddComponentParameter(264, "IsModal", true);
        builder.AddComponentParameter(265, "ShowCloseIcon", true);
        // Visible is bound to _showDeleteDialog in both directions, like the edit dialog.
        builder.AddComponentParameter(266, "Visible", _showDeleteDialog);
        builder.AddComponentParameter(267, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDeleteDialog = value));
        builder.AddAttribute(268, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(269);
            dialog.AddAttribute(270, "Header", (RenderFragment)(header =>
                header.AddMarkupContent(271, "<span class=\"font-semibold text-red-600\">Confirm Delete</span>")));
            dialog.AddAttribute(272, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(273, "p");
                content.AddAttribute(274, "class", "text-gray-700 dark:text-gray-300");
                content.AddMarkupContent(275, "\r\n                Are you sure you want to delete ");
                content.OpenElement(276, "strong");
                // The identifier is added as text inside the strong element, between two fixed
                // markup fragments.
                content.AddContent(277, _deleteIdentifier);
                content.CloseElement();
                content.AddMarkupContent(278, "? This action cannot be undone.\r\n            ");
                content.CloseElement();
            }));
            dialog.AddAttribute(279, "FooterTemplate", (RenderFragment)(footer =>
            {
                footer.OpenElement(280, "div");
                footer.AddAttribute(281, "class", "flex justify-end gap-2");
                footer.OpenComponent<SfButton>(282);
                footer.AddComponentParameter(283, "CssClass", "e-outline");
                // Cancel only hides the dialog; _deleteId and _deleteIdentifier keep their values
                // until the next ConfirmDelete.
                footer.AddComponentParameter(284, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDeleteDialog = false));
                footer.AddAttribute(285, "ChildContent", (RenderFragment)(label => label.AddContent(286, "Cancel")));
                footer.CloseComponent();
                footer.AddMarkupContent(287, "\r\n                ");
                footer.OpenComponent<SfButton>(288);
                footer.AddComponentParameter(289, "CssClass", "e-danger");
                // Delete stays disabled while a delete is running, so the same id is not sent
                // twice.
                footer.AddComponentParameter(290, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteDso));
                footer.AddComponentParameter(291, "Disabled", _isDeleting);
                footer.AddAttribute(292, "ChildContent", (RenderFragment)(label => label.AddContent(293, _isDeleting ? "Deleting..." : "Delete")));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lets Enter in the search box run the same search as the button; other keys do nothing.
    /// </summary>
    private async Task OnSearchKeyPress(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SearchDso();
        }
    }

    /// <summary>
    /// Searches by free text and refreshes _searchResults. A blank query is rejected with an error
    /// message before any request is made. StateHasChanged runs before the await so the busy label
    /// shows at once, and again in finally so the final state renders even when the call throws.
    /// SaveDso and DeleteDso also call this method to refresh the grid.
    /// </summary>
    private async Task SearchDso()
    {
        // Returns without a manual re-render; when called from a button or key event, the event
        // callback re-renders the page afterwards and shows the message.
        if (string.IsNullOrWhiteSpace(_searchQuery))
        {
            _statusMessage = "Please enter a search query";
            _isError = true;
            return;
        }

        _isSearching = true;
        // Clearing the message here is what the save and delete refresh relies on: a null message
        // after the call means the search succeeded.
        _statusMessage = null;
        _searchPerformed = true;
        StateHasChanged();

        try
        {
            // Requests up to 100 matches for the typed text; no other filter fields are set.
            var filter = new DeepSkyObjectSearchFilterDto
            {
                SearchTerm = _searchQuery,
                PageSize = 100
            };

            var result = await SearchService.SearchDeepSkyObjectsAsync(filter);
            // A null response or null Results list becomes an empty list, so the "no results"
            // notice shows instead of stale rows.
            _searchResults = result?.Results?.ToList() ?? new List<DeepSkyObjectSearchResultDto>();
        }
        catch (Exception ex)
        {
            // On failure the previous _searchResults stay on screen, and only the red message
            // changes.
            Logger.LogError(ex, "Error searching DSOs");
            _statusMessage = "Error searching: " + ex.Message;
            _isError = true;
        }
        finally
        {
            _isSearching = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opens the dialog in create mode with a new, empty model and no target id; no service call is
    /// made.
    /// </summary>
    private void ShowCreateDialog()
    {
        _editModel = new DeepSkyObjectCreateUpdateDto();
        _isEditing = false;
        _editingId = null;
        _showEditDialog = true;
    }

    /// <summary>
    /// Loads the object by id and copies its fields into a new edit model, then opens the dialog in
    /// edit mode. MagnitudeP, MorphType and Popularity have no form inputs, but they are copied so
    /// that an update sends them back unchanged. If the object is not found or the call fails, the
    /// dialog stays closed and a red message is shown.
    /// </summary>
    private async Task EditDso(Guid id)
    {
        try
        {
            var dso = await DsoService.GetDeepSkyObjectByIdAsync(id);
            if (dso == null)
            {
                _statusMessage = "DSO not found";
                _isError = true;
                return;
            }

            // NameList on the loaded object maps to AlternativeNames, the comma-separated field
            // shown in the form.
            _editModel = new DeepSkyObjectCreateUpdateDto
            {
                Identifier = dso.Identifier,
                RightAscension = dso.RightAscension,
                Declination = dso.Declination,
                Constellation = dso.Constellation,
                MagnitudeV = dso.MagnitudeV,
                MagnitudeP = dso.MagnitudeP,
                Distance = dso.Distance,
                SizeMaxArcmin = dso.SizeMaxArcmin,
                SizeMinArcmin = dso.SizeMinArcmin,
                PositionAngle = dso.PositionAngle,
                MorphType = dso.MorphType,
                Popularity = dso.Popularity,
                Notes = dso.Notes,
                AlternativeNames = dso.NameList
            };

            // Mode, id and visibility are set only after the model is built, so a failed load
            // never opens the dialog with half-filled data.
            _isEditing = true;
            _editingId = id;
            _showEditDialog = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading DSO for edit");
            _statusMessage = "Error loading DSO: " + ex.Message;
            _isError = true;
        }
    }

    /// <summary>
    /// Hides the dialog and discards unsaved edits by replacing the model; the edit mode and id
    /// stay as they were until the next open sets them.
    /// </summary>
    private void CloseEditDialog()
    {
        _showEditDialog = false;
        _editModel = new DeepSkyObjectCreateUpdateDto();
    }

    /// <summary>
    /// Creates or updates the object from _editModel, depending on the edit mode and stored id. The
    /// only check made here is a non-blank identifier; range limits come from the input components.
    /// On success the dialog closes and, if a search query exists, the grid is refreshed. On
    /// failure the dialog stays open with the user's input and a red message is shown.
    /// </summary>
    private async Task SaveDso()
    {
        // Blank or whitespace-only identifiers are rejected before _isSaving is set, so the dialog
        // stays open and editable.
        if (string.IsNullOrWhiteSpace(_editModel.Identifier))
        {
            _statusMessage = "Identifier is required";
            _isError = true;
            return;
        }

        _isSaving = true;
        _statusMessage = null;
        StateHasChanged();

        try
        {
            // Both conditions are needed for an update; otherwise the model is sent as a new
            // object.
            if (_isEditing && _editingId.HasValue)
            {
                await DsoService.UpdateDeepSkyObjectAsync(_editingId.Value, _editModel);
                _statusMessage = "Successfully updated " + _editModel.Identifier;
            }
            else
            {
                await DsoService.CreateDeepSkyObjectAsync(_editModel);
                _statusMessage = "Successfully created " + _editModel.Identifier;
            }

            _isError = false;
            // The dialog closes only after the service call returns without throwing; a failed
            // save keeps it open.
            _showEditDialog = false;

            // Refresh search results
            if (!string.IsNullOrWhiteSpace(_searchQuery))
            {
                // SearchDso clears _statusMessage, so the success text is kept here. After the
                // refresh, ??= puts it back only if the search left the message null. If the
                // refresh failed, its error text and red styling stay instead.
                var message = _statusMessage;
                await SearchDso();
                _statusMessage ??= message;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error saving DSO");
            _statusMessage = "Error saving: " + ex.Message;
            _isError = true;
        }
        finally
        {
            _isSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Stores the row's id and identifier for the confirmation dialog and opens it; nothing is
    /// deleted until DeleteDso runs.
    /// </summary>
    private void ConfirmDelete(Guid id, string identifier)
    {
        _deleteId = id;
        _deleteIdentifier = identifier;
        _showDeleteDialog = true;
    }

    /// <summary>
    /// Deletes the object stored by ConfirmDelete. The service's boolean result separates success
    /// from a reported failure, and exceptions are caught separately. On success the dialog closes
    /// and the search is rerun with the same message-preserving step as SaveDso. On false or on an
    /// exception the dialog stays open with a red message.
    /// </summary>
    private async Task DeleteDso()
    {
        _isDeleting = true;
        StateHasChanged();

        try
        {
            // Uses the id captured when the dialog opened, not any later state of the grid.
            var result = await DsoService.DeleteDeepSkyObjectAsync(_deleteId);
            if (result)
            {
                _statusMessage = "Successfully deleted " + _deleteIdentifier;
                _isError = false;
                _showDeleteDialog = false;

                // Refresh search results
                if (!string.IsNullOrWhiteSpace(_searchQuery))
                {
                    var message = _statusMessage;
                    await SearchDso();
                    _statusMessage ??= message;
                }
            }
            else
            {
                // A false result leaves the dialog open so the user can retry or cancel.
                _statusMessage = "Failed to delete DSO";
                _isError = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deleting DSO");
            _statusMessage = "Error deleting: " + ex.Message;
            _isError = true;
        }
        finally
        {
            // Always clears the busy flag and re-renders, so the Delete button is enabled again
            // after success, failure or an exception.
            _isDeleting = false;
            StateHasChanged();
        }
    }
}
