/*
 * Supports the collaboration parts of the community target detail page. It resolves the selected
 * linkable scheduled target, builds id-to-name lookups for observatories and equipment, loads the
 * project chat and marks it read, and loads the applicant's client options once. The name lookups
 * feed the option labels, and loading the options ends by loading the preview context. Each loader
 * blocks re-entry with a loading flag and writes failures to _error instead of throwing.
 */
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.ATarget;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

public partial class CommunityTargetDetail : ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Null when nothing is selected, and also when the selected id is not among the loaded
    /// options.
    /// </summary>
    private CollaborationLinkableTargetOption? SelectedLinkableScheduledTargetOption
        => _selectedLinkableScheduledTargetId.HasValue
            ? _linkableScheduledTargetOptions.FirstOrDefault(option => option.ScheduledTargetId == _selectedLinkableScheduledTargetId.Value)
            : null;

    private async Task<Dictionary<Guid, string>> GetLinkableTargetObservatoryLookupAsync()
    {
        var observatories = await ObservatoryService.GetUserObservatoriesAsync();
        // Grouping by id keeps the first entry of a duplicated observatory, because ToDictionary
        // would throw on a repeated key. A missing name falls back to a placeholder.
        return observatories
            .GroupBy(observatory => observatory.Id)
            .ToDictionary(group => group.Key, group => group.First().Name ?? "Unknown Observatory");
    }

    private async Task<Dictionary<Guid, string>> GetLinkableTargetEquipmentLookupAsync()
    {
        // The session's equipment list is fetched only when it is null or empty, and the result is
        // stored back on the session so later callers reuse it.
        if (SessionData.Equipments == null || SessionData.Equipments.Count == 0)
        {
            SessionData.Equipments = (await EquipmentService.GetAllEquipmentAsync()).ToList();
        }

        return SessionData.Equipments
            .GroupBy(equipment => equipment.Id)
            .ToDictionary(group => group.Key, group => group.First().NameOfEquipment ?? "Unknown Equipment");
    }

    /// <summary>
    /// Loads the dedicated project chat. The unread divider is taken before the chat is marked
    /// read, so the messages that were new when the chat opened stay marked.
    /// </summary>
    private async Task TryLoadProjectChatAsync()
    {
        var project = _detail?.CollaborationProject;
        // The loading flag stops a second load while one is running. Without a project there is no
        // chat to load.
        if (project is null || _isProjectChatLoading)
        {
            return;
        }

        try
        {
            _isProjectChatLoading = true;
            var chat = await CommunityTargetService.GetCollaborationProjectChatAsync(project.Id);
            _projectChat = chat;
            // The divider values are copied before the chat is marked read, because afterwards the
            // chat reports zero unread. For example, with 3 unread messages the divider keeps the
            // count 3.
            _projectChatUnreadDividerCount = chat?.UnreadCount ?? 0;
            _projectChatUnreadDividerLastReadAt = chat?.CurrentUserLastReadAt;

            if (chat is not null && chat.UnreadCount > 0)
            {
                await CommunityTargetService.MarkCollaborationProjectChatReadAsync(project.Id);
                // The local counts are zeroed by hand on both the chat and the project's summary,
                // so the page shows the chat as read without fetching it again.
                chat.UnreadCount = 0;
                if (project.ProjectChatSummary is not null)
                {
                    project.ProjectChatSummary.UnreadCount = 0;
                }
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isProjectChatLoading = false;
            // Re-renders in both the success and failure paths, so the cleared loading state and
            // any error reach the screen.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Loads the applicant's client configurations and licenses once and joins them into the
    /// options the application form offers. On failure the loaded flag stays unset, so a later
    /// call tries again.
    /// </summary>
    private async Task EnsureApplicationClientOptionsLoadedAsync()
    {
        if (_hasLoadedApplicationClientOptions || _isApplicationClientOptionsLoading)
        {
            return;
        }

        try
        {
            _isApplicationClientOptionsLoading = true;
            _applicationClientConfigurations = await ClientConfigurationService.GetAllConfigurationsAsync();
            _applicationClientLicenses = await ClientLicenseService.GetLicensesAsync();
            var observatoryLookup = await GetLinkableTargetObservatoryLookupAsync();
            var equipmentLookup = await GetLinkableTargetEquipmentLookupAsync();

            _applicationClientOptions = _applicationClientConfigurations
                .Select(configuration =>
                {
                    // A configuration without a matching license still gets an option; its names
                    // then come from the lookups or from placeholders.
                    var license = _applicationClientLicenses.FirstOrDefault(l => l.Id == configuration.ClientLicenseId);
                    return new ApplicationClientOption
                    {
                        ClientConfigurationId = configuration.Id,
                        ClientLicenseId = configuration.ClientLicenseId,
                        ClientName = string.IsNullOrWhiteSpace(license?.ClientName) ? "Unnamed client" : license.ClientName,
                        ImagingSoftware = configuration.ImagingSoftware ?? license?.ImagingSoftware,
                        ObservatoryName = observatoryLookup.GetValueOrDefault(configuration.ObservatoryId, license?.ObservatoryName ?? "Unknown Observatory"),
                        EquipmentName = equipmentLookup.GetValueOrDefault(configuration.EquipmentId, license?.EquipmentName ?? "Unknown Equipment")
                    };
                })
                .OrderBy(option => option.ClientName)
                .ToList();

            // With exactly one option and nothing chosen yet, that option is preselected, so the
            // form does not wait for a choice.
            if (_applicationClientOptions.Count == 1 && !_collaborationApplicationEditor.ClientConfigurationId.HasValue)
            {
                _collaborationApplicationEditor.ClientConfigurationId = _applicationClientOptions[0].ClientConfigurationId;
            }

            // Set only after every fetch has succeeded. The preview load follows, so the preview
            // matches the options just loaded, including a preselected one.
            _hasLoadedApplicationClientOptions = true;
            await LoadApplicationPreviewContextAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isApplicationClientOptionsLoading = false;
        }
    }
}
