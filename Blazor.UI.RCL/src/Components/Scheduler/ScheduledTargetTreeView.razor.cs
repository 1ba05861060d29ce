using Blazor.Model;
using Blazor.Model.Enums;
using Blazor.Services;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using static Shared.Model.DTO.Scheduler.ScheduledTargetStatsDto;

namespace Blazor.UI.RCL.Components.Scheduler
{
    /// <summary>
    /// Tree view for scheduled targets.
    /// </summary>
    public partial class ScheduledTargetTreeView : ApplicationComponentBase, IAsyncDisposable
    {
        #region Properties

        private SfTreeView<TreeNodeData> _treeView = null!;
        private bool _isLoading = false;
        private bool _hasSelectedGoals = false;

        // DialogYesNo ref for goal deletion confirmation
        private DialogYesNo? _goalDeleteConfirmDialog;

        // Pending delete state (preserved across async dialog confirmation)
        private Guid _pendingDeleteTargetId;
        /// <summary>
        /// Captured when the delete is requested because the confirmation dialog returns later,
        /// after the selection may have changed.
        /// </summary>
        private Guid _pendingDeletePanelId;
        /// <summary>
        /// Goal IDs are strings here, unlike the Guid target and panel IDs.
        /// </summary>
        private string? _pendingDeleteGoalId;
        /// <summary>
        /// Says whether the pending goal belongs to a panel or to the target itself.
        /// </summary>
        private bool _pendingDeleteIsPanelGoal;

        // Copied goals for paste operation
        private List<ImagingGoalDto>? _copiedGoals;

        // Track scheduler target template initialization
        private bool _schedulerTargetTemplatesLoaded = false;

        // Add Goal Dialog
        private bool _showAddGoalDialog = false;
        /// <summary>
        /// Null while the add-goal dialog is closed; the panel ID is set only when the goal is
        /// added to a panel.
        /// </summary>
        private Guid? _addGoalTargetId = null;
        private Guid? _addGoalPanelId = null;
        private Guid? _selectedExposureTemplateId = null;
        /// <summary>
        /// Null until the user picks a status in the dialog.
        /// </summary>
        private ScheduledTargetStatus? _selectedStatus = null;

        /// <summary>
        /// Current grouping option for tree display
        /// </summary>
        private TargetGroupByOption _groupBy = TargetGroupByOption.Target;

        /// <summary>
        /// Current sorting option for tree display
        /// </summary>
        private TargetSortByOption _sortBy = TargetSortByOption.Priority;

        /// <summary>
        /// Tracks the previously highlighted target ID for clearing
        /// </summary>
        private Guid? _previousHighlightedTargetId = null;

        #endregion
    }
}
