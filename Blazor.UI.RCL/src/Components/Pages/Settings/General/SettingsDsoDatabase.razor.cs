using System.Threading.Tasks;
using Blazor.Model.SessionData;
using Blazor.Services.Api;
using Blazor.Services.Api.DSO;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Blazor.UI.RCL.Components.Pages.Settings.General
{
    /// <summary>
    /// The offline deep-sky database of this device: reads the local store's state on opening and
    /// fills the store from the backend's catalogue on request. Either way a filled store sets
    /// SessionData.IsOfflineDatabaseAvailable, which unblocks the DSO search.
    /// </summary>
    public partial class SettingsDsoDatabase : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        #region Dependency Injections

        [Inject]
        private SessionData SessionData { get; set; } = default!;

        [Inject]
        private IIndexedDbDsoService IndexedDbDsoService { get; set; } = default!;

        [Inject]
        private IDsoOfflineApiService DsoOfflineApiService { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        #endregion

        private bool _loading = true;
        private bool _downloading;
        private int _objectCount;
        private string? _version;
        private string? _error;

        #region Methods

        protected override async Task OnInitializedAsync()
        {
            try
            {
                await ReadLocalStoreAsync();
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// InitializeAsync is true only for a store that holds objects; the count and version are
        /// read only then.
        /// </summary>
        private async Task ReadLocalStoreAsync()
        {
            using var jsContext = IndexedDbDsoService.UseInteractiveJsContext();
            var available = await IndexedDbDsoService.InitializeAsync();
            _objectCount = available ? await IndexedDbDsoService.GetCountAsync() : 0;
            _version = available ? await IndexedDbDsoService.GetDatabaseVersionAsync() : null;
            SessionData.IsOfflineDatabaseAvailable = available;
        }

        /// <summary>
        /// Fetches the catalogue (the static file, else the generated one), replaces the local store
        /// with it and records the backend's version when the backend tells it. The service answers
        /// a failed fetch with null, so nothing replaces a store that is already there.
        /// </summary>
        private async Task DownloadDatabaseAsync()
        {
            _downloading = true;
            _error = null;
            try
            {
                var objects = await DsoOfflineApiService.GetOfflineDataAsync();
                if (objects == null || objects.Count == 0)
                {
                    _error = localizer["DSODatabaseDownloadFailed"];
                    return;
                }

                using (IndexedDbDsoService.UseInteractiveJsContext())
                {
                    if (!await IndexedDbDsoService.StoreDsoDataAsync(objects))
                    {
                        _error = localizer["DSODatabaseStoreFailed"];
                        return;
                    }

                    var info = await DsoOfflineApiService.GetDatabaseInfoAsync();
                    if (!string.IsNullOrWhiteSpace(info?.DatabaseVersion))
                    {
                        await IndexedDbDsoService.SetDatabaseVersionAsync(info.DatabaseVersion);
                    }
                }

                await ReadLocalStoreAsync();
            }
            finally
            {
                _downloading = false;
            }
        }

        #endregion
    }
}
