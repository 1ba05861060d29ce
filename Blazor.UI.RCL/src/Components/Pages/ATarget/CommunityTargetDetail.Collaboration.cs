/*
 * Handles the application form's client choice: a chosen client's configuration id is stored on
 * the editor, then the equipment and observatory behind that configuration are loaded into per-id
 * caches that feed the rig summary and framing preview. Every load ends by clearing the loading
 * flag and marking the framing preview dirty, whether it succeeded or not.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    private async Task SelectApplicationClientAsync(ChangeEventArgs args)
    {
        _collaborationApplicationEditor.ClientConfigurationId = ParseNullableGuid(args.Value);
        await LoadApplicationPreviewContextAsync();
    }

    /// <summary>
    /// Loads the equipment and site of the chosen client (once each) for the application's rig
    /// summary and framing preview, and asks the preview atlas to redraw.
    /// </summary>
    private async Task LoadApplicationPreviewContextAsync()
    {
        var configuration = SelectedApplicationClientConfiguration;
        (_selectedApplicationPreviewEquipment, _selectedApplicationPreviewObservatory) = (null, null);
        try
        {
            _isApplicationPreviewContextLoading = true;
            if (configuration is not null)
            {
                if (!_applicationPreviewEquipmentCache.TryGetValue(configuration.EquipmentId, out var equipment))
                {
                    // Caching by equipment id means that switching back to an earlier client needs
                    // no second fetch. A null answer is cached as well, so it is not requested
                    // again.
                    _applicationPreviewEquipmentCache[configuration.EquipmentId] = equipment = await EquipmentService.GetEquipmentByIdAsync(configuration.EquipmentId);
                }

                if (!_applicationPreviewObservatoryCache.TryGetValue(configuration.ObservatoryId, out var observatory))
                {
                    // Observatories are cached the same way, by their own id, so two clients at
                    // one site share a single fetch.
                    _applicationPreviewObservatoryCache[configuration.ObservatoryId] = observatory = await ObservatoryService.GetObservatoryByIdAsync(configuration.ObservatoryId);
                }

                (_selectedApplicationPreviewEquipment, _selectedApplicationPreviewObservatory) = (equipment, observatory);
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isApplicationPreviewContextLoading = false;
            MarkApplicationFramingPreviewDirty();
        }
    }
}
