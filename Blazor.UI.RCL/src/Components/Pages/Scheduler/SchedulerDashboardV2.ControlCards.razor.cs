/*
 * Builds the scheduler dashboard's control cards for the selected client as render fragments,
 * using RenderTreeBuilder calls instead of Razor markup. Each fragment reads the component's
 * shared selection fields (_selectedClient, _selectedClientId, _selectedEquipment) when it runs,
 * not when it is created, so it shows whatever is selected at render time. A fragment emits
 * nothing while its selection check fails. Status values are copied from the selected client's DTO
 * into child-card parameters by name, and event callbacks send actions in those cards back to
 * handler methods on this component.
 */
using Blazor.UI.RCL.Components.Client;
using Blazor.UI.RCL.Components.Client.Equipment;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Components.Pages.Scheduler
{
    public partial class SchedulerDashboardV2 : ApplicationComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Renders the session status card, and only when a client DTO is present. Parameters are
        /// matched to SessionStatusCard properties by string name at runtime, so a misspelled or
        /// removed name compiles but makes Blazor throw when it sets the card's parameters.
        /// </summary>
        private RenderFragment RenderSessionStatus() => builder =>
        {
            if (_selectedClient != null)
            {
                // Blazor's diffing relies on sequence numbers staying stable between renders.
                // Every call below runs unconditionally inside this branch, so each parameter gets
                // the same number on every render. Wrapping one call in a condition would shift
                // the numbers of all calls after it.
                var seq = 0;
                builder.OpenComponent<SessionStatusCard>(seq++);
                builder.AddComponentParameter(seq++, "ClientLicenseId", _selectedClient.ClientLicenseId);
                // The target name, id and exposure counts come from helper methods on this
                // component rather than from DTO fields, so the card shows this component's view
                // of the active target.
                builder.AddComponentParameter(seq++, "CurrentTarget", GetActiveControlTargetName());
                builder.AddComponentParameter(seq++, "CurrentTargetId", GetActiveControlTargetId());
                builder.AddComponentParameter(seq++, "ExposuresCompleted", GetCurrentTargetCompletedExposures());
                builder.AddComponentParameter(seq++, "ExposuresPlanned", GetCurrentTargetPlannedExposures());
                builder.AddComponentParameter(seq++, "CurrentFilter", _selectedClient.CurrentFilter);
                builder.AddComponentParameter(seq++, "CameraTemperature", _selectedClient.CameraTemperature);
                builder.AddComponentParameter(seq++, "CoolerPower", _selectedClient.CoolerPower);
                builder.AddComponentParameter(seq++, "GuidingRmsArcsec", _selectedClient.GuidingRmsArcsec);
                builder.AddComponentParameter(seq++, "IsTracking", _selectedClient.IsTracking);
                builder.AddComponentParameter(seq++, "CurrentOperation", _selectedClient.CurrentOperation);
                builder.AddComponentParameter(seq++, "ClientVersion", _selectedClient.ClientVersion);
                builder.AddComponentParameter(seq++, "DefaultSchedulerConfigurationName", _selectedClient.DefaultSchedulerConfigurationName);
                builder.AddComponentParameter(seq++, "SchedulerCompatibilitySummary", _selectedClient.SchedulerCompatibilitySummary);
                builder.AddComponentParameter(seq++, "SchedulerCompatibilityDetails", _selectedClient.SchedulerCompatibilityDetails);
                builder.AddComponentParameter(seq++, "SchedulerCompatibilityMinimumPluginVersion", _selectedClient.SchedulerCompatibilityMinimumPluginVersion);
                builder.AddComponentParameter(seq++, "IsSchedulerCompatibilityVersionUnknown", _selectedClient.IsSchedulerCompatibilityVersionUnknown);
                // The last operation result is looked up by license id through this component
                // rather than read from the DTO, so the card sees whatever that helper returns for
                // this client.
                builder.AddComponentParameter(seq++, "LastOperationResult", GetLastOperationResultForClient(_selectedClient.ClientLicenseId));
                builder.AddComponentParameter(seq++, "LastAutofocusReport", _selectedClient.LastAutofocusReport);
                builder.AddComponentParameter(seq++, "LastPlateSolveReport", _selectedClient.LastPlateSolveReport);
                builder.AddComponentParameter(seq++, "IsCameraConnected", _selectedClient.IsCameraConnected);
                builder.AddComponentParameter(seq++, "IsFilterWheelConnected", _selectedClient.IsFilterWheelConnected);
                builder.AddComponentParameter(seq++, "IsFocuserConnected", _selectedClient.IsFocuserConnected);
                builder.AddComponentParameter(seq++, "IsTelescopeConnected", _selectedClient.IsTelescopeConnected);
                builder.AddComponentParameter(seq++, "IsGuiderConnected", _selectedClient.IsGuiderConnected);
                builder.AddComponentParameter(seq++, "IsRotatorConnected", _selectedClient.IsRotatorConnected);
                builder.AddComponentParameter(seq++, "IsFlatPanelConnected", _selectedClient.IsFlatPanelConnected);
                builder.AddComponentParameter(seq++, "FocuserPosition", _selectedClient.FocuserPosition);
                builder.AddComponentParameter(seq++, "RotatorAngle", _selectedClient.RotatorAngle);
                builder.AddComponentParameter(seq++, "IsExposing", _selectedClient.IsExposing);
                builder.AddComponentParameter(seq++, "ExposureDurationSeconds", _selectedClient.ExposureDurationSeconds);
                builder.AddComponentParameter(seq++, "ExposureElapsedSeconds", _selectedClient.ExposureElapsedSeconds);
                builder.AddComponentParameter(seq++, "IsSlewing", _selectedClient.IsSlewing);
                builder.AddComponentParameter(seq++, "IsFocuserMoving", _selectedClient.IsFocuserMoving);
                builder.AddComponentParameter(seq++, "MountAltitude", _selectedClient.MountAltitude);
                builder.AddComponentParameter(seq++, "MountAzimuth", _selectedClient.MountAzimuth);
                builder.AddComponentParameter(seq++, "MountRa", _selectedClient.MountRightAscension);
                builder.AddComponentParameter(seq++, "MountDec", _selectedClient.MountDeclination);
                // The parked flag comes from a member on this component, not from the DTO, unlike
                // the other mount values around it.
                builder.AddComponentParameter(seq++, "IsParked", (bool?)IsSelectedClientMountParked);
                builder.AddComponentParameter(seq++, "TrackingRate", _selectedClient.MountTrackingRate);
                builder.AddComponentParameter(seq++, "SelectedFilter", _selectedClient.SelectedFilter);
                builder.AddComponentParameter(seq++, "IsGuiding", _selectedClient.IsGuiding);
                builder.AddComponentParameter(seq++, "IsMeridianFlipping", _selectedClient.IsMeridianFlipping);
                builder.AddComponentParameter(seq++, "FlatPanelLightOn", _selectedClient.FlatPanelLightOn);
                builder.AddComponentParameter(seq++, "FlatPanelBrightness", _selectedClient.FlatPanelBrightness);
                builder.AddComponentParameter(seq++, "FlatPanelCoverState", _selectedClient.FlatPanelCoverState);
                builder.AddComponentParameter(seq++, "IsSafetyMonitorConnected", _selectedClient.IsSafetyMonitorConnected);
                builder.AddComponentParameter(seq++, "IsSafe", _selectedClient.IsSafe);
                builder.AddComponentParameter(seq++, "IsWeatherConnected", _selectedClient.IsWeatherConnected);
                builder.AddComponentParameter(seq++, "WeatherTemperature", _selectedClient.WeatherTemperature);
                builder.AddComponentParameter(seq++, "WeatherHumidity", _selectedClient.WeatherHumidity);
                builder.AddComponentParameter(seq++, "WeatherDewPoint", _selectedClient.WeatherDewPoint);
                builder.AddComponentParameter(seq++, "WeatherCloudCover", _selectedClient.WeatherCloudCover);
                builder.AddComponentParameter(seq++, "WeatherSkyQuality", _selectedClient.WeatherSkyQuality);
                builder.AddComponentParameter(seq++, "IsSequenceRunning", _selectedClient.IsSequenceRunning);
                builder.AddComponentParameter(seq++, "SequenceName", _selectedClient.SequenceName);
                builder.AddComponentParameter(seq++, "SequenceTree", _selectedClient.SequenceTree);
                builder.AddComponentParameter(seq++, "ClientState", (ClientState?)_selectedClient.State);
                // The timezone is worked out by GetDisplayTimezone from the whole client DTO, not
                // passed through as a single field.
                builder.AddComponentParameter(seq++, "ObservatoryTimezone", GetDisplayTimezone(_selectedClient));
                builder.AddComponentParameter(seq++, "ObservatoryId", _selectedClient.ObservatoryId);
                builder.AddComponentParameter(seq++, "EquipmentId", _selectedClient.EquipmentId);
                // These two layout flags are fixed to true, so this dashboard always asks for the
                // dense equipment layout and the mobile target header, whatever the platform.
                builder.AddComponentParameter(seq++, "UseDenseEquipmentStatusLayout", true);
                builder.AddComponentParameter(seq++, "UseMobileFriendlyTargetHeader", true);
                builder.AddComponentParameter(seq++, "MissingFilterMappings", GetSelectedClientMissingFilterMappings());
                // EventCallback.Factory.Create with this as receiver makes Blazor re-render this
                // component after the handler finishes. The card's changes then show up without a
                // manual StateHasChanged call.
                builder.AddComponentParameter(seq++, "OnConfigureFilterMapping", EventCallback.Factory.Create(this, OpenSelectedClientFilterMappingDialog));
                // The three Guid callbacks receive an id supplied by the card and pass it to the
                // matching handler on this component: refresh sequence status, open the target in
                // the tree, or edit the target.
                builder.AddComponentParameter(seq++, "OnRefreshSequenceStatus", EventCallback.Factory.Create<Guid>(this, RefreshSelectedClientSequenceStatusAsync));
                builder.AddComponentParameter(seq++, "OnOpenTargetInTree", EventCallback.Factory.Create<Guid>(this, OpenCurrentTargetInTree));
                builder.AddComponentParameter(seq++, "OnEditTarget", EventCallback.Factory.Create<Guid>(this, EditCurrentTargetFromSessionStatus));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// Unlike the session card, this one is gated only on the selected id. If the id is set but
        /// the DTO is still null, every snapshot parameter below is passed as null.
        /// </summary>
        private RenderFragment RenderSequenceControl() => builder =>
        {
            if (_selectedClientId.HasValue)
            {
                var seq = 0;
                builder.OpenComponent<SequenceControlCard>(seq++);
                // The license id comes from _selectedClientId, not from the DTO, so the card can
                // be rendered before the DTO is available.
                builder.AddComponentParameter(seq++, "ClientLicenseId", _selectedClientId.Value);
                builder.AddComponentParameter(seq++, "IsSequenceRunning", _selectedClient?.IsSequenceRunning);
                builder.AddComponentParameter(seq++, "SequenceName", _selectedClient?.SequenceName);
                builder.AddComponentParameter(seq++, "SequenceFilesFolder", _selectedClient?.SequenceFilesFolder);
                builder.AddComponentParameter(seq++, "AvailableSequenceFiles", _selectedClient?.AvailableSequenceFiles);
                builder.AddComponentParameter(seq++, "SequenceTree", _selectedClient?.SequenceTree);
                // Mobile action buttons are enabled only when both hold: the platform is mobile
                // and the mobile sequence tab is the active tab. On desktop this is always false.
                builder.AddComponentParameter(seq++, "UseMobileActionButtons", _mobileControlTab == MobileControlTabSequence && _isMobilePlatform);
                // These two flags are passed as true on every render.
                builder.AddComponentParameter(seq++, "AutoHydrateOnInit", true);
                builder.AddComponentParameter(seq++, "RenderInlineSequenceTree", true);
                // The card reports sequence snapshots back as a ClientStatusDto, which
                // HandleSequenceSnapshotChanged receives. Because the callback is bound to this
                // component, this component re-renders after that handler runs.
                builder.AddComponentParameter(seq++, "OnSequenceSnapshotChanged", EventCallback.Factory.Create<ClientStatusDto>(this, HandleSequenceSnapshotChanged));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// Renders the client control card whenever an id is selected. Name, observatory id and
        /// equipment id come through as null while the DTO is missing.
        /// </summary>
        private RenderFragment RenderSchedulerMode() => builder =>
        {
            if (_selectedClientId.HasValue)
            {
                var seq = 0;
                builder.OpenComponent<ClientControlCard>(seq++);
                builder.AddComponentParameter(seq++, "ClientLicenseId", _selectedClientId.Value);
                builder.AddComponentParameter(seq++, "ClientName", _selectedClient?.ClientName);
                // The mode falls back to Normal when the DTO is null or its SchedulerMode is null,
                // so the card always gets a concrete mode value.
                builder.AddComponentParameter(seq++, "SchedulerMode", _selectedClient?.SchedulerMode ?? Shared.Model.DTO.Client.SchedulerMode.Normal);
                builder.AddComponentParameter(seq++, "ObservatoryId", _selectedClient?.ObservatoryId);
                builder.AddComponentParameter(seq++, "EquipmentId", _selectedClient?.EquipmentId);
                builder.CloseComponent();
            }
        };

        private RenderFragment RenderEquipment() => builder =>
        {
            // Both the id and the DTO are required here, because the section receives the whole
            // client DTO, not a set of separate fields.
            if (_selectedClientId.HasValue && _selectedClient != null)
            {
                var seq = 0;
                builder.OpenComponent<EquipmentControlSection>(seq++);
                builder.AddComponentParameter(seq++, "ClientLicenseId", _selectedClientId.Value);
                builder.AddComponentParameter(seq++, "Client", _selectedClient);
                // _selectedEquipment is passed as is, alongside the client.
                builder.AddComponentParameter(seq++, "Equipment", _selectedEquipment);
                // OnEquipmentCommandSent is bound with this component as receiver, so this
                // component re-renders after a command from the section is handled.
                builder.AddComponentParameter(seq++, "OnCommandSent", EventCallback.Factory.Create(this, OnEquipmentCommandSent));
                builder.CloseComponent();
            }
        };
    }
}
