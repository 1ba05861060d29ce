/*
 * Holds the state of a client status dashboard component: loaded client statuses and remote
 * command history, client and scheduler selections, image preview and pan values, chart and dialog
 * references, and two nullable timers with a disposed flag. The class derives from
 * ApplicationComponentBase and implements IAsyncDisposable, a contract for releasing resources
 * such as these timers asynchronously.
 */
using System.Security.Claims;
using Blazor.UI.RCL.Components.Client.Equipment;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Client;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Charts;
namespace Blazor.UI.RCL.Components.Client
{
    public partial class ClientStatusDashboard : ApplicationComponentBase, IAsyncDisposable
    {
        private Guid? _previousInitialClientId;
        #region Fields

        private List<ClientStatusDto> _clients = new();
        private List<RemoteCommandDto> _commandHistory = new();
        /// <summary>
        /// The default! initializer only silences the nullable warning, so the field is actually
        /// null until something assigns it and must not be used before that.
        /// </summary>
        private FilterMappingDialog _filterMappingDialog = default!;
        private bool _isLoading;
        private Guid? _selectedSchedulerConfigId;
        private bool _loadingClientConfig;
        private bool _showHistory;
        private bool _showImagePreview;
        private bool _showHistoryExpanded;
        private Guid? _selectedClientId;
        private Guid? _selectedDropdownClientId;
        private ClientStatusDto? _previewClient;
        private ImageHistoryItemDto? _previewImageHistoryItem;
        private bool _signalRConnected;
        private bool _isDarkMode;
        private bool _showAutoStretched;
        private string? _autoStretchedImage;
        private bool _isLoadingAutoStretch;
        private Guid? _lastSelectedClientRichStatusClientId;
        private Guid? _expandedCommandId;
        private bool _isImageFullSize;
        private double _imagePanX;
        private double _imagePanY;
        private bool _showAllCommands;
        private int? _highlightedImageIndex;
        /// <summary>
        /// Like the dialog field, this starts as null despite default!.
        /// </summary>
        private SfChart _hfrChart = default!;

        /// <summary>
        /// System.Threading.Timer runs its callback on a thread-pool thread, not on the renderer's
        /// synchronization context.
        /// </summary>
        private System.Threading.Timer? _refreshTimer;
        private const int RefreshIntervalMs = 5000; // Poll every 5 seconds

        private System.Threading.Timer? _clockTimer;
        private bool _disposed;
        
        private int _weatherRefreshCounter = 0;
        private const int WeatherRefreshInterval = 12;
        #endregion
    }
}
