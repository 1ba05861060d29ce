/*
 * A display card for a focuser. The parent supplies connection, movement, position, temperature
 * and autofocus data through parameters, and user actions go back to it through the event
 * callbacks. The component keeps only local UI state: a target position and which panels are
 * expanded. Helper methods shift timestamps into the observatory's timezone and turn raw failure
 * and fitting-method strings into readable labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Client;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.Components.Common;

namespace Blazor.UI.RCL.Components.Client.Equipment;

/// <summary>
/// Focuser equipment card with autofocus controls and history.
/// </summary>
public partial class FocuserEquipmentCard : ApplicationComponentBase
{
    [Parameter]
    public bool IsConnected { get; set; }

    [Parameter]
    public bool? IsMoving { get; set; }

    [Parameter]
    public int? Position { get; set; }

    [Parameter]
    public double? Temperature { get; set; }

    [Parameter]
    public AutofocusReportDto? LastAutofocusReport { get; set; }

    [Parameter]
    public List<AutofocusReportDto>? AutofocusHistory { get; set; }

    [Parameter]
    public EventCallback OnConnect { get; set; }

    [Parameter]
    public EventCallback OnDisconnect { get; set; }

    [Parameter]
    public EventCallback<int> OnMoveToPosition { get; set; }

    [Parameter]
    public EventCallback OnStop { get; set; }

    [Parameter]
    public EventCallback OnRunAutofocus { get; set; }

    [Parameter]
    public EventCallback OnStopAutofocus { get; set; }

    [Parameter]
    public string? ObservatoryTimezone { get; set; }

    /// <summary>
    /// Private state, separate from the Position parameter, so a parent re-render that sets
    /// Position does not overwrite it.
    /// </summary>
    private int TargetPosition { get; set; }
    private bool _isHistoryExpanded;
    private bool _isChartExpanded;
    /// <summary>
    /// Lets only one report graph be open at a time; null means none is open.
    /// </summary>
    private string? _expandedReportId;

    private void ToggleHistoryExpanded()
    {
        _isHistoryExpanded = !_isHistoryExpanded;
    }

    private void ToggleChartExpanded()
    {
        _isChartExpanded = !_isChartExpanded;
    }

    private void ToggleReportGraph(string reportId)
    {
        // Clicking the open report's id closes it, while clicking another id switches the open
        // graph to that report.
        _expandedReportId = _expandedReportId == reportId ? null : reportId;
    }

    private DateTime ToObservatoryTime(DateTime inputTime)
    {
        return Shared.Services.Helper.TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }

    private static string FormatFailureReason(string? failureReason)
    {
        // Null, empty and whitespace-only input all give an empty string.
        if (string.IsNullOrWhiteSpace(failureReason))
        {
            return string.Empty;
        }

        // Only this code is translated, ignoring case; any other reason is shown unchanged.
        if (failureReason.Equals("STARHFR", StringComparison.OrdinalIgnoreCase))
        {
            return "Star HFR validation failed";
        }

        return failureReason;
    }

    /// <summary>
    /// Formats FittingMethod to remove class path prefix and Fitting/Fittings suffix.
    /// Example: "NINA.RestAPIMonitor.Plugin.HyperbolicFitting" → "Hyperbolic"
    /// </summary>
    private string FormatFittingMethod(string? fittingMethod)
    {
        if (string.IsNullOrEmpty(fittingMethod))
            return "";

        // Remove namespace path (everything before last dot)
        var className = fittingMethod.Contains('.') 
            ? fittingMethod.Substring(fittingMethod.LastIndexOf('.') + 1) 
            : fittingMethod;

        // Remove "Fitting" or "Fittings" suffix
        if (className.EndsWith("Fitting", StringComparison.OrdinalIgnoreCase))
            className = className.Substring(0, className.Length - 7);
        else if (className.EndsWith("Fittings", StringComparison.OrdinalIgnoreCase))
            className = className.Substring(0, className.Length - 8);

        // Suffixes are matched ignoring case, so "X.ConstantFittings" becomes "Constant", and a
        // bare "Fitting" becomes an empty string.
        return className;
    }
}
