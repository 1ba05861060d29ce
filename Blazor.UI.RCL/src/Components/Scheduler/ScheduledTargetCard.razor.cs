/*
 * Holds the per-card state of a scheduled target card: selection, loading flags, an opposition
 * date with its own computed flag, locally held chart data, the last chart query context,
 * expansion toggles and the chosen mosaic panel.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Popups;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.Scheduler
{
    public partial class ScheduledTargetCard : ApplicationComponentBase
    {
        #region Helpers

        private bool isSelectedLocal;
        private bool _isLoadingImageHistory;

        private DateTime? _calculatedOppositionDate;
        /// <summary>
        /// Separate from _calculatedOppositionDate because that date is nullable, so a null value
        /// alone cannot show whether a calculation has already happened.
        /// </summary>
        private bool _oppositionDateCalculated;

        private Shared.Model.DTO.Astro.BatchChartDataResponseDto? _localChartData;
        private bool _isLoadingChart;
        // Cache for chart query context
        private bool? _lastAutoExpandCharts;
        private bool? _lastAutoExpandImaging;
        /// <summary>
        /// Nullable, so null stands for no earlier value to compare the current chart context
        /// against.
        /// </summary>
        private Guid? _lastChartTargetId;
        private Guid? _lastChartObservatoryId;
        private Guid? _lastChartDsoId;
        private DateTime? _lastChartStartTime;
        private DateTime? _lastChartEndTime;
        private Guid? _selectedTemplateId;

        // Mosaic panel management dialog state
        private bool _showMosaicPanelsDialog;

        #endregion

        #region Model/State

        /// <summary>
        /// Unset bool fields default to false, so each of these toggles starts false for a new card
        /// instance.
        /// </summary>
        bool isChartExpanded;
        bool isImagingExpanded;
        bool isCompactImagingExpanded;
        bool isNormalImagingExpanded;
        bool isCompactMetaExpanded;

        /// <summary>
        /// Currently selected panel for this target
        /// </summary>
        private ScheduledTargetPanelDto? _selectedPanel;

        #endregion
    }
}
