/*
 * Holds the per-instance state of a partial Blazor component that derives from
 * ApplicationComponentBase and implements IDisposable, with no behaviour of its own. The fields
 * cover loading and error flags, the IDs and signature string last recorded, the loaded
 * observatory, equipment and configuration, selection IDs, visibility flags and targets for
 * several dialogs, and a cancellation token source with an integer version counter.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.Buttons;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Services;
using Shared.Model;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Client;
using Shared.Services;
using Syncfusion.Blazor.Lists;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class NightSchedulePreview : ApplicationComponentBase, IDisposable
{
    private bool _loading;
    private string? _loadingMessage;
    private string? _error;
    /// <summary>
    /// Nullable Guid fields let "nothing recorded" be told apart from Guid.Empty, which is itself a
    /// valid Guid value.
    /// </summary>
    private Guid? _lastLoadedObservatoryId;
    private Guid? _lastLoadedEquipmentId;
    private string? _lastGeneratedPreviewSignature;

    private ObservatoryDto? _observatory;
    private EquipmentDto? _equipment;
    private SchedulerConfigurationDto? _configuration;
    private Guid? _selectedConfigId;
    private bool _accordionExpanded;
    private bool _showNowLine;
    private Guid? _selectedSessionTargetId;
    private Guid? _selectedSkippedTargetId;
    private bool _targetCardDialogVisible;
    private bool _isLoadingTargetCard;
    private ScheduledTargetDto? _targetCardTarget;
    private List<ImageHistoryItemDto>? _targetCardImageHistory;
    private bool _capturedImagesDialogVisible;
    private ScheduledTargetDto? _targetToViewCapturedImages;
    private bool _editTargetDialogVisible;
    private ScheduledTargetDto? _editTargetDialogTarget;
    /// <summary>
    /// Component references like this one stay null until assigned, so any use must check for null
    /// first.
    /// </summary>
    private EditImagingGoalsDialog? _editImagingGoalsDialog;
    private AssignAstroBinImageDialog? _astroBinDialog;
    private ScheduledTargetDto? _targetForAstroBinAssignment;
    /// <summary>
    /// CancellationTokenSource is disposable, and this class declares IDisposable.
    /// </summary>
    private CancellationTokenSource? _previewCts;
    private int _previewGenerationVersion;
    private bool _isMobilePlatform;
}
