/*
 * Holds the private state of a target search page: loading and search flags, the result count,
 * filter sidebar and dialog visibility, the items picked for editing or deletion, display toggles,
 * the sort field, and fixed string keys for view settings. All flags start false and the count
 * starts at zero.
 */
using Blazor.Model.ViewModel;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Components.Pages.User;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.ATarget;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.SplitButtons;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class TargetSearch : ApplicationComponentBase
{
    private bool isLoading = false;
    /// <summary>
    /// Starts false, apart from totalCount, so a zero count before any search need not mean an
    /// empty result.
    /// </summary>
    private bool hasSearched = false;
    private int totalCount = 0;
    private bool _showMobileFilter = false;
    private bool _hideFilterSidebar = false;
    /// <summary>
    /// Nullable reference that stays null until assigned, so any use must check for null first.
    /// </summary>
    private Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search.DeepSkyObjectFilterContent? _filterContentComponent;

    // Edit dialog fields
    private bool showEditDialog = false;
    private TargetListItemDto? selectedItemForEdit = null;

    // Dialogs
    private DialogYesNo? dialogYesNo;
    /// <summary>
    /// Null means no single target is marked for deletion.
    /// </summary>
    private TargetSearchResult? targetToDelete = null;
    private bool isBulkDelete = false;
    private bool isBulkAddToScheduler = false;
    private bool _showBulkAddDialog = false;
    /// <summary>
    /// Nullable, so it must be null-checked before its methods are called.
    /// </summary>
    private CreateScheduledTargetDialog? _createScheduledTargetDialog;

    // Auto-search flag for quick filter chips
    private bool autoSearchOnQuickFilter = false;

    // Image visibility for current results
    private bool _hideImages = false;

    // Desktop/MAUI auto-expand for Charts and Imaging Possibilities
    private bool _autoExpandChartsDesktopMaui = false;
    private bool _autoExpandImagingDesktopMaui = false;

    // Sort field selector for results display
    private TargetSortField currentSortField = TargetSortField.ISSFavorableDays;

    // Mobile layout detection
    private bool _isMobileLayout = false;

    // Bookmark view mode
    private const string BookmarkViewModeKey = "targetsearch-bookmark-view-mode";

    // Component visibility keys
    private const string ShowChartsKey = "targetsearch-show-charts";
    /// <summary>
    /// Kept as constants so every use of a setting names the same string; the values must stay
    /// distinct from one another.
    /// </summary>
    private const string ShowImagingPossibilitiesKey = "targetsearch-show-imaging-possibilities";
    private const string AutoExpandChartsDesktopMauiKey = "targetsearch-auto-expand-charts-desktop-maui";
    private const string AutoExpandImagingDesktopMauiKey = "targetsearch-auto-expand-imaging-desktop-maui";

    /// <summary>
    /// A struct, so it holds a default value rather than null until Blazor binds it to a rendered
    /// element.
    /// </summary>
    ElementReference resultsContainer;
}
