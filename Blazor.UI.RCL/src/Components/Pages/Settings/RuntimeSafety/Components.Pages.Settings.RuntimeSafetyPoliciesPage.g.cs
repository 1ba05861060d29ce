#pragma warning disable 1591

namespace Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using System.Net.Http;
    using System.Net.Http.Json;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
    using Blazor.UI.RCL;
    using Blazor.UI.RCL.Components;
    using Blazor.UI.RCL.Components.Common;
    using System.Collections.Generic;
    using System.Linq;
    using Blazor.Services.Api.Settings;
    using Shared.Model.DTO.Settings;
    using Blazor.UI.RCL.Components.Pages.Settings.General;
    using Syncfusion.Blazor.Buttons;
    using Blazor.Services.View.Logic.Interfaces;
    using Shared.Model.Enums;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.Extensions.Localization;
    using Blazor.UI.RCL.LocalizationResources;
    using Blazor.Services.Api.Settings.Interfaces;
    using Blazor.UI.RCL.Services;
    using Syncfusion.Blazor.Cards;
    using Syncfusion.Blazor.Charts;
    using Syncfusion.Blazor.Inputs;
    using Syncfusion.Blazor.Grids;
    using Syncfusion.Blazor.Calendars;
    using Microsoft.IdentityModel.Tokens;
    using Syncfusion.Blazor.DropDowns;
    using Syncfusion.Blazor.Lists;
    using Syncfusion.Blazor.Navigations;
    using Syncfusion.Blazor.Notifications;
    using Syncfusion.Blazor.Popups;
    using Syncfusion.Blazor.RichTextEditor;
    using Syncfusion.Blazor.Schedule;
    using Syncfusion.Blazor.SplitButtons;
    using Syncfusion.Blazor.DataForm;

    [Microsoft.AspNetCore.Authorization.Authorize]
    public class RuntimeSafetyPoliciesPage : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "am-settings-shell am-settings-surface");
            __builder.OpenElement(2, "section");
            __builder.AddAttribute(3, "class", "am-card am-card--soft am-settings-toolbar");
            __builder.AddMarkupContent(4, "<div class=\"am-settings-toolbar__heading\"><h2 class=\"am-settings-toolbar__title\">Runtime Safety Policies</h2>\n            <p class=\"am-settings-toolbar__subtitle\">Create reusable automation safety rules, conditions, and recovery actions for client runtime monitoring.</p></div>\n        ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "am-settings-toolbar__actions");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "am-settings-toolbar__toggle");
            __builder.AddMarkupContent(9, "<span class=\"am-settings-toolbar__toggle-label\">View</span>\n                ");
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.General.GridListSwitch>(10);
            __builder.AddComponentParameter(11, "Checked", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
                                       IsGridView
            ));
            __builder.AddComponentParameter(12, "CheckedChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => IsGridView = __value, IsGridView))));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\n            ");
            __builder.OpenComponent<Blazor.UI.RCL.Components.Common.AmDropdownMenu>(14);
            __builder.AddComponentParameter(15, "ButtonCssClass", "am-dropdown-btn");
            __builder.AddComponentParameter(16, "IconCss", "e-icons e-template");
            __builder.AddComponentParameter(17, "Content", "Add Template");
            __builder.AddComponentParameter(18, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Blazor.UI.RCL.Components.Common.AmDropdownItem>>(
                                          _templateMenuItems
            ));
            __builder.AddComponentParameter(19, "OnItemSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, new System.Func<System.String, System.Threading.Tasks.Task>(HandleTemplateSelected))));
            __builder.CloseComponent();
            __builder.AddMarkupContent(20, "\n            ");
            __builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(21);
            __builder.AddComponentParameter(22, "IconCss", "e-icons e-plus");
            __builder.AddComponentParameter(23, "CssClass", "am-action-btn am-action-btn--primary");
            __builder.AddComponentParameter(24, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(AddPolicy))));
            __builder.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(26, "\n                Blank Policy\n            ");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n\r\n    ");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "id", "x-runtime-safety-list");
            __builder.AddAttribute(30, "class", "mt-3");
             if (IsGridView)
            {
                __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety.RuntimeSafetyPoliciesGridView>(31);
                __builder.AddComponentParameter(32, "Policies", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(
                                  _policies
                ));
                __builder.AddComponentParameter(33, "OnEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, new System.Func<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto, System.Threading.Tasks.Task>(EditPolicy))));
                __builder.AddComponentParameter(34, "OnCopy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, new System.Func<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto, System.Threading.Tasks.Task>(CopyPolicy))));
                __builder.AddComponentParameter(35, "OnDelete", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, DeleteConfirm)));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety.RuntimeSafetyPoliciesListView>(36);
                __builder.AddComponentParameter(37, "Policies", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(
                                        _policies
                ));
                __builder.AddComponentParameter(38, "OnEdit", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, new System.Func<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto, System.Threading.Tasks.Task>(EditPolicy))));
                __builder.AddComponentParameter(39, "OnCopy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, new System.Func<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto, System.Threading.Tasks.Task>(CopyPolicy))));
                __builder.AddComponentParameter(40, "OnDelete", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, DeleteConfirm)));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n\r\n");
            __builder.OpenComponent<Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety.EditRuntimeSafetyPolicy>(42);
            __builder.AddComponentParameter(43, "Policy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(
                                         currentPolicy
            ));
            __builder.AddComponentParameter(44, "OnSave", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto>(this, new System.Func<Shared.Model.DTO.Settings.RuntimeStopSafetyPolicyDto, System.Threading.Tasks.Task>(SavePolicy))));
            __builder.AddComponentReferenceCapture(45, (__value) => {
                         editDialog = (Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety.EditRuntimeSafetyPolicy)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(46, "\r\n\r\n");
            __builder.OpenComponent<Blazor.UI.RCL.Components.Common.DialogYesNo>(47);
            __builder.AddComponentParameter(48, "Target", "#x-runtime-safety-list");
            __builder.AddComponentParameter(49, "Content", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
                                   yesNoContent
            ));
            __builder.AddComponentParameter(50, "OnClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Boolean>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, new System.Func<System.Boolean, System.Threading.Tasks.Task>(OnYesNoDialogClose))));
            __builder.AddComponentReferenceCapture(51, (__value) => {
                         dialogYesNo = (Blazor.UI.RCL.Components.Common.DialogYesNo)__value;
            }
            );
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        private EditRuntimeSafetyPolicy editDialog;
        private Blazor.UI.RCL.Components.Common.DialogYesNo dialogYesNo;

        private bool _isGridView;

        private bool IsGridView {
            get => _isGridView;
            set {
                if (_isGridView == value)
                {
                    return;
                }

                _isGridView = value;
                _ = UserPreferenceService.SetPreferenceAsync("RuntimeSafetyIsGridView", value, true);
            }
        }

        [Microsoft.AspNetCore.Components.InjectAttribute] Blazor.Services.Api.Settings.UserPreferenceService UserPreferenceService { get; set; }
        [Microsoft.AspNetCore.Components.InjectAttribute] Blazor.Services.View.Logic.Interfaces.IErrorHandlerService _errorHandler { get; set; }
        private RuntimeStopSafetyPolicyDto currentPolicy = new();
        private List<RuntimeStopSafetyPolicyDto> _policies = new();
        private string yesNoContent = "";

        private const string RuntimeSafetyTemplateHeartbeatStop = "heartbeat-stop";
        private const string RuntimeSafetyTemplateSafetyMonitor = "safety-monitor";
        private const string RuntimeSafetyTemplateCloudParkRetry = "cloud-park-retry";
        private const string RuntimeSafetyTemplateDawnCutoff = "dawn-cutoff";

        private readonly List<AmDropdownItem> _templateMenuItems = new()
        {
            new AmDropdownItem { Id = RuntimeSafetyTemplateHeartbeatStop, Text = "Stale heartbeat stop", IconCss = "e-icons e-warning" },
            new AmDropdownItem { Id = RuntimeSafetyTemplateSafetyMonitor, Text = "Safety monitor unsafe or unknown", IconCss = "e-icons e-shield" },
            new AmDropdownItem { Id = RuntimeSafetyTemplateCloudParkRetry, Text = "Cloud cover park and retry", IconCss = "e-icons e-cloud" },
            new AmDropdownItem { Id = RuntimeSafetyTemplateDawnCutoff, Text = "Astronomical dawn sequence cutoff", IconCss = "e-icons e-sun" }
        };

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            _isGridView = await UserPreferenceService.GetPreferenceAsync<bool>("RuntimeSafetyIsGridView", true);
            await LoadPolicies();
        }

        private static void NormalizePolicy(RuntimeStopSafetyPolicyDto policy)
        {
            if (string.IsNullOrWhiteSpace(policy.Name))
            {
                policy.Name = "Runtime Safety Policy";
            }
        }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        [Inject]
        private IRuntimeStopSafetyPolicyApiService RuntimeSafetyApiService { get; set; }

        private async Task LoadPolicies()
        {
            try
            {
                _policies = (await RuntimeSafetyApiService.GetAllAsync()).ToList();
                StateHasChanged();
            }
            catch (Exception exc)
            {
                await _errorHandler.HandleErrorAsync("Error loading runtime safety policies", string.Empty, exc, true, false);
            }
        }

        private async Task AddPolicy()
        {
            currentPolicy = new RuntimeStopSafetyPolicyDto
            {
                Id = Guid.Empty,
                Name = "New Runtime Safety Policy",
                AlwaysStopWhenNoTargetsForNight = false
            };
            if (editDialog != null) await editDialog.Show();
        }

        private async Task HandleTemplateSelected(string itemId)
        {
            currentPolicy = itemId switch
            {
                RuntimeSafetyTemplateHeartbeatStop => CreateHeartbeatStopTemplate(),
                RuntimeSafetyTemplateSafetyMonitor => CreateSafetyMonitorTemplate(),
                RuntimeSafetyTemplateCloudParkRetry => CreateCloudParkRetryTemplate(),
                RuntimeSafetyTemplateDawnCutoff => CreateDawnCutoffTemplate(),
                _ => new RuntimeStopSafetyPolicyDto
                {
                    Id = Guid.Empty,
                    Name = "New Runtime Safety Policy",
                    AlwaysStopWhenNoTargetsForNight = false
                }
            };

            if (editDialog != null)
            {
                await editDialog.Show();
            }
        }

        private async Task EditPolicy(RuntimeStopSafetyPolicyDto policy)
        {
            try
            {
                var full = await RuntimeSafetyApiService.GetByIdAsync(policy.Id);
                currentPolicy = full != null ? Clone(full) : Clone(policy);
                if (editDialog != null) await editDialog.Show();
            }
            catch (Exception exc)
            {
                await _errorHandler.HandleErrorAsync("Error loading runtime safety policy", string.Empty, exc, true, false);
            }
        }

        private async Task CopyPolicy(RuntimeStopSafetyPolicyDto policy)
        {
            try
            {
                var full = await RuntimeSafetyApiService.GetByIdAsync(policy.Id) ?? policy;
                currentPolicy = Clone(full);
                currentPolicy.Id = Guid.Empty;
                currentPolicy.Name = "Copy of " + full.Name;
                currentPolicy.IsDefault = false;
                if (editDialog != null) await editDialog.Show();
            }
            catch (Exception exc)
            {
                await _errorHandler.HandleErrorAsync("Error copying runtime safety policy", string.Empty, exc, true, false);
            }
        }

        private async Task SavePolicy(RuntimeStopSafetyPolicyDto policy)
        {
            try
            {
                NormalizePolicy(policy);
                if (policy.Id == Guid.Empty)
                    await RuntimeSafetyApiService.CreateAsync(policy);
                else
                    await RuntimeSafetyApiService.UpdateAsync(policy);
                await LoadPolicies();
            }
            catch (Exception exc)
            {
                await _errorHandler.HandleErrorAsync("Error saving runtime safety policy", string.Empty, exc, true, false);
            }
        }

        private void DeleteConfirm(RuntimeStopSafetyPolicyDto policy)
        {
            currentPolicy = policy;
            yesNoContent = "Delete this runtime safety policy?";
            dialogYesNo?.Show();
        }

        private async Task OnYesNoDialogClose(bool result)
        {
            if (result && currentPolicy.Id != Guid.Empty)
            {
                try
                {
                    await RuntimeSafetyApiService.DeleteAsync(currentPolicy.Id);
                    await LoadPolicies();
                }
                catch (Exception exc)
                {
                    await _errorHandler.HandleErrorAsync("Error deleting runtime safety policy", string.Empty, exc, true, false);
                }
            }
        }

        private static RuntimeStopSafetyPolicyDto Clone(RuntimeStopSafetyPolicyDto source) => new()
        {
            Id = source.Id,
            UserId = source.UserId,
            Name = source.Name,
            Description = source.Description,
            IsDefault = source.IsDefault,
            AlwaysStopWhenNoTargetsForNight = source.AlwaysStopWhenNoTargetsForNight,
            Rules = source.Rules?.Select(r => new RuntimeSafetyRuleDto
            {
                Id = r.Id,
                Name = r.Name,
                IsEnabled = r.IsEnabled,
                Conditions = r.Conditions?.Select(c => new RuntimeSafetyMetricConditionDto
                {
                    MetricKey = c.MetricKey,
                    ConditionOperator = c.ConditionOperator,
                    NumericValue = c.NumericValue,
                    BoolValue = c.BoolValue
                }).ToList() ?? new List<RuntimeSafetyMetricConditionDto>(),
                ActivationType = r.ActivationType,
                LocalTime = r.LocalTime,
                TwilightReference = r.TwilightReference,
                TimeOffsetMinutes = r.TimeOffsetMinutes,
                UnknownDataBehavior = r.UnknownDataBehavior,
                TriggerDelayMinutes = r.TriggerDelayMinutes,
                RecoveryDelayMinutes = r.RecoveryDelayMinutes,
                CooldownMinutes = r.CooldownMinutes,
                MaxExecutionsPerNight = r.MaxExecutionsPerNight,
                MetricKey = r.MetricKey,
                ConditionOperator = r.ConditionOperator,
                NumericValue = r.NumericValue,
                BoolValue = r.BoolValue,
                Actions = r.Actions?.ToList() ?? new List<SchedulerViolationAction>(),
                ActionConfigs = r.ActionConfigs?.Select(cfg => new RuntimeSafetyActionConfigDto
                {
                    Action = cfg.Action,
                    ReconnectComponent = cfg.ReconnectComponent,
                    WaitMinutes = cfg.WaitMinutes,
                    RetryWhenRuleClears = cfg.RetryWhenRuleClears,
                    RetryCheckIntervalMinutes = cfg.RetryCheckIntervalMinutes,
                    CoolerDeltaC = cfg.CoolerDeltaC,
                    Email = cfg.Email == null ? null : new RuntimeSafetyEmailActionConfigDto
                    {
                        AdditionalRecipients = cfg.Email.AdditionalRecipients?.ToList() ?? new List<string>(),
                        SubjectTemplate = cfg.Email.SubjectTemplate,
                        BodyTemplate = cfg.Email.BodyTemplate
                    },
                    Notification = cfg.Notification == null ? null : new RuntimeSafetyNotificationActionConfigDto
                    {
                        TitleTemplate = cfg.Notification.TitleTemplate,
                        ContentTemplate = cfg.Notification.ContentTemplate
                    }
                }).ToList() ?? new List<RuntimeSafetyActionConfigDto>(),
                Notes = r.Notes
            }).ToList() ?? new List<RuntimeSafetyRuleDto>(),
            CreatedAt = source.CreatedAt,
            UpdatedAt = source.UpdatedAt
        };

        private static RuntimeStopSafetyPolicyDto CreateHeartbeatStopTemplate()
        {
            return new RuntimeStopSafetyPolicyDto
            {
                Id = Guid.Empty,
                Name = "Stale Heartbeat Stop",
                Description = "Stops the sequence and alerts when client heartbeats stop arriving for too long.",
                AlwaysStopWhenNoTargetsForNight = false,
                Rules = new List<RuntimeSafetyRuleDto>
                {
                    CreateRule(
                        name: "Heartbeat older than 10 minutes",
                        conditions: new List<RuntimeSafetyMetricConditionDto>
                        {
                            CreateNumericCondition("heartbeatAgeMinutes", RuntimeSafetyConditionOperator.GreaterThan, 10)
                        },
                        actions: new List<SchedulerViolationAction> { SchedulerViolationAction.SendNotification, SchedulerViolationAction.StopAndDisableActiveSequence },
                        unknownDataBehavior: RuntimeSafetyUnknownDataBehavior.TriggerWarningThenStop,
                        cooldownMinutes: 30,
                        maxExecutionsPerNight: 1,
                        actionConfigs: new List<RuntimeSafetyActionConfigDto>
                        {
                            CreateNotificationActionConfig(
                                "Heartbeat stale",
                                "Client heartbeat is stale or missing. Runtime safety stopped the sequence.")
                        })
                }
            };
        }

        private static RuntimeStopSafetyPolicyDto CreateSafetyMonitorTemplate()
        {
            return new RuntimeStopSafetyPolicyDto
            {
                Id = Guid.Empty,
                Name = "Safety Monitor Unsafe Or Unknown",
                Description = "Stops the sequence when the safety monitor reports unsafe or no reliable state is available.",
                AlwaysStopWhenNoTargetsForNight = false,
                Rules = new List<RuntimeSafetyRuleDto>
                {
                    CreateRule(
                        name: "Safety monitor unsafe or unknown",
                        conditions: new List<RuntimeSafetyMetricConditionDto>
                        {
                            CreateBoolCondition("safetyMonitorSafe", RuntimeSafetyConditionOperator.Equal, false)
                        },
                        actions: new List<SchedulerViolationAction> { SchedulerViolationAction.SendNotification, SchedulerViolationAction.StopAndDisableActiveSequence },
                        unknownDataBehavior: RuntimeSafetyUnknownDataBehavior.TriggerWarningThenStop,
                        triggerDelayMinutes: 2,
                        cooldownMinutes: 30,
                        maxExecutionsPerNight: 1,
                        actionConfigs: new List<RuntimeSafetyActionConfigDto>
                        {
                            CreateNotificationActionConfig(
                                "Safety monitor alert",
                                "Safety monitor reported unsafe or unknown state. Runtime safety stopped the sequence.")
                        })
                }
            };
        }

        private static RuntimeStopSafetyPolicyDto CreateCloudParkRetryTemplate()
        {
            return new RuntimeStopSafetyPolicyDto
            {
                Id = Guid.Empty,
                Name = "Cloud Cover Park And Retry",
                Description = "Parks and retries later when clouds stay too high, with debounce and recovery delays to avoid flapping.",
                AlwaysStopWhenNoTargetsForNight = false,
                Rules = new List<RuntimeSafetyRuleDto>
                {
                    CreateRule(
                        name: "Cloud cover above 70%",
                        conditions: new List<RuntimeSafetyMetricConditionDto>
                        {
                            CreateNumericCondition("cloudCoverPercent", RuntimeSafetyConditionOperator.GreaterThan, 70)
                        },
                        actions: new List<SchedulerViolationAction> { SchedulerViolationAction.SendNotification, SchedulerViolationAction.Park },
                        unknownDataBehavior: RuntimeSafetyUnknownDataBehavior.LogOnly,
                        triggerDelayMinutes: 10,
                        recoveryDelayMinutes: 15,
                        cooldownMinutes: 30,
                        maxExecutionsPerNight: 3,
                        actionConfigs: new List<RuntimeSafetyActionConfigDto>
                        {
                            CreateNotificationActionConfig(
                                "Cloud cover too high",
                                "Cloud cover stayed above the configured threshold. Runtime safety parked the mount and will retry later."),
                            CreateRetryActionConfig(SchedulerViolationAction.Park, 30, true, 5)
                        })
                }
            };
        }

        private static RuntimeStopSafetyPolicyDto CreateDawnCutoffTemplate()
        {
            return new RuntimeStopSafetyPolicyDto
            {
                Id = Guid.Empty,
                Name = "Astronomical Dawn Sequence Cutoff",
                Description = "Stops the sequence after astronomical dawn plus an offset so daytime imaging does not continue unattended.",
                AlwaysStopWhenNoTargetsForNight = false,
                Rules = new List<RuntimeSafetyRuleDto>
                {
                    CreateRule(
                        name: "Sequence still running after astronomical dawn +30 min",
                        conditions: new List<RuntimeSafetyMetricConditionDto>
                        {
                            CreateBoolCondition("isSequenceRunning", RuntimeSafetyConditionOperator.Equal, true)
                        },
                        actions: new List<SchedulerViolationAction> { SchedulerViolationAction.SendNotification, SchedulerViolationAction.StopAndDisableActiveSequence },
                        activationType: RuntimeSafetyActivationType.RelativeTwilight,
                        twilightReference: RuntimeSafetyTwilightReference.AstronomicalDawn,
                        timeOffsetMinutes: 30,
                        unknownDataBehavior: RuntimeSafetyUnknownDataBehavior.LogOnly,
                        maxExecutionsPerNight: 1,
                        actionConfigs: new List<RuntimeSafetyActionConfigDto>
                        {
                            CreateNotificationActionConfig(
                                "Dawn cutoff reached",
                                "Sequence was still running after astronomical dawn plus the configured offset. Runtime safety stopped the sequence.")
                        })
                }
            };
        }

        private static RuntimeSafetyRuleDto CreateRule(
            string name,
            List<RuntimeSafetyMetricConditionDto> conditions,
            List<SchedulerViolationAction> actions,
            RuntimeSafetyActivationType activationType = RuntimeSafetyActivationType.Always,
            RuntimeSafetyTwilightReference twilightReference = RuntimeSafetyTwilightReference.AstronomicalDawn,
            int timeOffsetMinutes = 0,
            RuntimeSafetyUnknownDataBehavior unknownDataBehavior = RuntimeSafetyUnknownDataBehavior.LogOnly,
            int triggerDelayMinutes = 0,
            int recoveryDelayMinutes = 0,
            int cooldownMinutes = 0,
            int? maxExecutionsPerNight = null,
            List<RuntimeSafetyActionConfigDto> actionConfigs = null)
        {
            var primaryCondition = conditions.First();

            return new RuntimeSafetyRuleDto
            {
                Name = name,
                IsEnabled = true,
                Conditions = conditions,
                MetricKey = primaryCondition.MetricKey,
                ConditionOperator = primaryCondition.ConditionOperator,
                NumericValue = primaryCondition.NumericValue,
                BoolValue = primaryCondition.BoolValue,
                ActivationType = activationType,
                TwilightReference = twilightReference,
                TimeOffsetMinutes = timeOffsetMinutes,
                UnknownDataBehavior = unknownDataBehavior,
                TriggerDelayMinutes = triggerDelayMinutes,
                RecoveryDelayMinutes = recoveryDelayMinutes,
                CooldownMinutes = cooldownMinutes,
                MaxExecutionsPerNight = maxExecutionsPerNight,
                Actions = actions,
                ActionConfigs = actionConfigs ?? new List<RuntimeSafetyActionConfigDto>()
            };
        }

        private static RuntimeSafetyMetricConditionDto CreateNumericCondition(
            string metricKey,
            RuntimeSafetyConditionOperator conditionOperator,
            double value)
        {
            return new RuntimeSafetyMetricConditionDto
            {
                MetricKey = metricKey,
                ConditionOperator = conditionOperator,
                NumericValue = value
            };
        }

        private static RuntimeSafetyMetricConditionDto CreateBoolCondition(
            string metricKey,
            RuntimeSafetyConditionOperator conditionOperator,
            bool value)
        {
            return new RuntimeSafetyMetricConditionDto
            {
                MetricKey = metricKey,
                ConditionOperator = conditionOperator,
                BoolValue = value
            };
        }

        private static RuntimeSafetyActionConfigDto CreateNotificationActionConfig(string title, string content)
        {
            return new RuntimeSafetyActionConfigDto
            {
                Action = SchedulerViolationAction.SendNotification,
                Notification = new RuntimeSafetyNotificationActionConfigDto
                {
                    TitleTemplate = title,
                    ContentTemplate = content
                }
            };
        }

        private static RuntimeSafetyActionConfigDto CreateRetryActionConfig(
            SchedulerViolationAction action,
            int waitMinutes,
            bool retryWhenRuleClears,
            int retryCheckIntervalMinutes)
        {
            return new RuntimeSafetyActionConfigDto
            {
                Action = action,
                WaitMinutes = waitMinutes,
                RetryWhenRuleClears = retryWhenRuleClears,
                RetryCheckIntervalMinutes = retryCheckIntervalMinutes
            };
        }
    }
}
#pragma warning restore 1591
