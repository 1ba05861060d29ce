/*
 * Declares the constants and per-instance state of the CloudCalibrationManager component, a
 * partial class deriving from ApplicationComponentBase. The state covers subscription and usage
 * data, the selected upload file and its progress, and busy flags for each long-running action. It
 * also holds the ids of the items being edited, viewed, downloaded or deleted, references to
 * confirmation and editing dialogs, three separate calibration filters, and the export dialog's
 * settings and estimate. Every field starts at its declared default, so nullable references and
 * ids are null until assigned.
 */
using Blazor.Services;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Dialogs;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Users;
using Shared.Services;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Lists;
using System.Text.Json;
using Task = System.Threading.Tasks.Task;

namespace Blazor.UI.RCL.Components.Pages.Settings.Storage
{
    /// <summary>
    /// Manages cloud calibration-master uploads, storage visibility, and library actions for the Cloud Service.
    /// </summary>
    public partial class CloudCalibrationManager : ApplicationComponentBase
    {
        /// <summary>
        /// The leading 10L makes the whole product long: 10 × 1024 × 1024 × 1024 = 10,737,418,240
        /// bytes (10 GiB). In int arithmetic this would overflow, because it exceeds 2,147,483,647.
        /// </summary>
        private const long MaxUploadBytes = 10L * 1024 * 1024 * 1024;
        /// <summary>
        /// 21,474,836,480 bytes is exactly 20 × 1,073,741,824, which is 20 GiB, twice
        /// MaxUploadBytes.
        /// </summary>
        private const long DefaultFreeCloudStorageLimitBytes = 21474836480L;
        private const string UploadCalibrationFileInputId = "cloud-calibration-master-file-input";

        private UserSubscriptionDto? _subscription;
        private CloudStorageUsageDto? _usage;
        private IBrowserFile? _selectedFile;
        private bool _isBusy;
        private bool _isUploading;
        private bool _isExportDialogVisible;
        private bool _isSubmittingExportDialog;
        private bool _showDisabledAssets;
        private bool _manualMatchesOnly;
        private Guid? _editingCapturedImageId = null;
        private string? _savingCalibrationGroupKey;
        private bool _isBulkCalibrationRematchBusy;
        private string? _activeScopeActionKey;
        private string? _processingCloudPlanId;
        private bool _isProcessingCloudPurchase;
        private bool _isOpeningBillingPortal;
        private bool _isSubscriptionDialogVisible;
        private bool _isUploadDialogVisible;
        private bool _isEditAssetDialogVisible;
        private bool _calibrationTargetCardDialogVisible;
        private bool _isLoadingCalibrationTargetCard;
        private bool _isSavingAssetMetadata;

        /// <summary>
        /// The Uploads tab is the active admin tab whenever a new instance is created.
        /// </summary>
        private CloudServiceAdminTab _activeAdminTab = CloudServiceAdminTab.Uploads;
        private Guid? _selectedEquipmentId;
        private string? _selectedFilterKey;
        private DateTime? _uploadEffectiveFromUtc;
        private DateTime? _uploadEffectiveToUtc;
        private Guid? _assetEditEquipmentId;
        private string? _assetEditFilterKey;
        private Guid? _editingCalibrationAssetMetadataId;
        private Guid? _selectedLibraryEquipmentId;
        private Guid? _activeLibraryAssetActionId;
        private Guid? _viewingCalibrationAssetId;
        private Guid? _downloadingCalibrationAssetId;
        private Guid? _deletingCalibrationAssetId;
        private Guid? _downloadingExportArchiveId;
        private bool _showCalibrationAssetViewer;
        private string? _calibrationAssetViewerFilePath;
        private string? _calibrationAssetViewerFileName;
        private string? _calibrationAssetViewerStatusText;
        private string? _calibrationAssetViewerImageUrl;
        private string? _downloadedCalibrationAssetTempFilePath;
        private ScheduledTargetDto? _calibrationTargetCardTarget;
        /// <summary>
        /// Starts as an empty list rather than null, so code can enumerate it before any history
        /// has been assigned.
        /// </summary>
        private List<ImageHistoryItemDto> _calibrationTargetCardImageHistory = new();
        private bool _calibrationCapturedImagesDialogVisible;
        private ScheduledTargetDto? _calibrationTargetCardCapturesTarget;
        private bool _calibrationEditTargetDialogVisible;
        private ScheduledTargetDto? _calibrationEditTargetDialogTarget;
        private EditImagingGoalsDialog? _calibrationEditImagingGoalsDialog;
        private AssignAstroBinImageDialog? _calibrationAstroBinDialog;
        private ScheduledTargetDto? _calibrationTargetForAstroBinAssignment;
        private Guid? _pendingDeleteCalibrationTargetId;
        private string? _calibrationTargetCardError;
        private CalibrationLibraryAssetDto? _pendingDeleteCalibrationAsset;
        private CloudExportArchiveDto? _pendingDeleteExportArchive;
        private PendingCloudScopeDelete? _pendingDeleteCloudScope;
        /// <summary>
        /// The percentage is a double, while the two counters below are long so they can hold byte
        /// counts up to MaxUploadBytes, which exceeds the int range.
        /// </summary>
        private double _uploadProgressPercent;
        private long _uploadProgressBytesTransferred;
        private long _uploadProgressTotalBytes;
        /// <summary>
        /// All four confirmation dialog references are null until something assigns them, so calls
        /// through them need a null check.
        /// </summary>
        private DialogYesNo? _deleteCalibrationAssetDialog;
        private DialogYesNo? _deleteExportArchiveDialog;
        private DialogYesNo? _deleteCloudScopeDialog;
        private DialogYesNo? _deleteCalibrationTargetDialog;
        /// <summary>
        /// Each of the three filters gets its own new instance, so changing the match filter does
        /// not change the storage or export filter.
        /// </summary>
        private CloudCaptureCalibrationFilterDto _matchCalibrationFilter = new();
        private CloudCaptureCalibrationFilterDto _storageCalibrationFilter = new();
        private Guid? _exportDialogScheduledTargetId;
        private Guid? _exportDialogImagingGoalId;
        /// <summary>
        /// New instances default to the Apf archive format.
        /// </summary>
        private CloudExportArchiveFormatDto _exportArchiveFormat = CloudExportArchiveFormatDto.Apf;
        /// <summary>
        /// Nullable with a starting value of 90, so a new export begins with that minimum grade,
        /// and null is also representable.
        /// </summary>
        private int? _exportMinimumGradeScore = 90;
        private DateTime? _exportCapturedAfterLocalDate;
        private DateTime? _exportCapturedBeforeLocalDate;
        private CloudCaptureCalibrationFilterDto _exportCalibrationFilter = new();
        private CloudExportEstimateDto? _exportEstimate;
        private bool _isLoadingExportEstimate;
        private string? _exportEstimateError;
        /// <summary>
        /// Null until a source is assigned. Being a CancellationTokenSource, it is disposable, and
        /// replacing it without cancelling leaves any earlier token uncancelled.
        /// </summary>
        private CancellationTokenSource? _exportEstimateCancellation;
    }
}
