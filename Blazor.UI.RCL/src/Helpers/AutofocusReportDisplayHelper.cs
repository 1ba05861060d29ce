/*
 * A report counts as a displayed success when flagged successful, or when it has a positive final
 * position, positive HFR and data points.
 */
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Helpers;

public static class AutofocusReportDisplayHelper
{
    public static bool IsDisplaySuccess(AutofocusReportDto? report)
    {
        if (report is null)
        {
            return false;
        }

        if (report.Success)
        {
            return true;
        }

        return report.FinalPosition > 0
            && report.FinalHfr > 0
            && report.DataPoints?.Count > 0;
    }
}
