/*
 * Renders a collapsible list of mosaic panels, each showing its RA, Dec and position angle. When a
 * panel is expanded, it also shows the imaging goals of the scheduled panel with the same number,
 * with progress for each goal and for the enabled goals in total. BuildRenderTree builds the whole
 * tree by hand. A click on a panel header toggles that panel's number in _expandedPanels, so
 * expansion state lives only in this component instance. The static ExportToCSV writes the same
 * panel list as semicolon-delimited CSV and passes it, base64-encoded, to a JavaScript
 * downloadFile function. The instance overload takes its arguments from the component's parameters
 * and from SessionData.
 */
using Blazor.Model.SessionData;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Components.DeepSkyObjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Services.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services;

namespace Blazor.UI.RCL.Components.Common
{
    /// <summary>
    /// There is no Razor markup here: BuildRenderTree produces all output, and each element uses a
    /// fixed sequence number that Blazor's diffing compares between renders.
    /// </summary>
    public class SimpleMosaicPanelList : ApplicationComponentBase
    {

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Only the instance ExportToCSV uses this, to read the coordinate format in effect for the
        /// session.
        /// </summary>
        [Inject] private SessionData SessionData { get; set; } = null!;
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
        
        [Parameter]
        public string CssClass { get; set; } = "";
        
        /// <summary>
        /// A null or empty list renders a single placeholder message. The order of the list does
        /// not matter, because both rendering and export sort by PanelNumber.
        /// </summary>
        [Parameter]
        public List<MosaicPanelInfo>? PanelCoordinates { get; set; }
        
        /// <summary>
        /// Rendering never reads this. Only the CSV export uses it, to split each panel number into
        /// a column index and a row index.
        /// </summary>
        [Parameter]
        public int MosaicPanelsX { get; set; }
        
        [Parameter]
        public string? EquipmentName { get; set; }
        
        [Parameter]
        public string? TargetName { get; set; }
        
        /// <summary>
        /// Optional. When it is null, or has no panel with a matching number, the panel renders as
        /// enabled and expanding it shows no goal details.
        /// </summary>
        [Parameter]
        public ScheduledTargetDto? ScheduledTarget { get; set; }

        /// <summary>
        /// Holds panel numbers rather than list positions, so the expansion state follows a panel
        /// even if the list order changes. Entries are never cleared when PanelCoordinates is
        /// replaced.
        /// </summary>
        private HashSet<int> _expandedPanels = new();

        /// <summary>
        /// Plain coordinate holder. The export's index arithmetic treats PanelNumber as 1-based. PA
        /// is shown with one decimal in the list and written with two in the CSV.
        /// </summary>
        public class MosaicPanelInfo
        {
            public int PanelNumber { get; set; }
            public double RA { get; set; }
            public double Dec { get; set; }
            public double PA { get; set; }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);

            if (PanelCoordinates != null && PanelCoordinates.Any())
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "space-y-2");

                // The sequence numbers inside this loop repeat for every panel, and no key is set,
                // so Blazor's diff matches the panels of successive renders by position.
                foreach (var panel in PanelCoordinates.OrderBy(p => p.PanelNumber))
                {
                    // CoordinateDisplay takes a DSO rather than raw numbers, so a DTO is built
                    // from the panel on every render.
                    var dso = CreateDsoFromPanel(panel);
                    // Panels are matched by number. If the scheduled target has duplicate numbers,
                    // the first match wins.
                    var schedulerPanel = ScheduledTarget?.Panels?.FirstOrDefault(p => p.PanelNumber == panel.PanelNumber);
                    bool isExpanded = _expandedPanels.Contains(panel.PanelNumber);
                    // A missing scheduler panel counts as enabled. Only an existing panel with
                    // IsEnabled false is dimmed.
                    string panelOpacity = (schedulerPanel?.IsEnabled ?? true) ? "" : "opacity-50";

                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", $"bg-gray-50 dark:bg-gray-700 rounded {panelOpacity}");

                    // Panel header (click to expand/collapse)
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "flex items-center justify-between text-xs py-2 px-2 cursor-pointer hover:bg-gray-100 dark:hover:bg-gray-600 rounded");
                    // foreach gives each iteration its own panel variable, so every header's
                    // lambda toggles its own panel number.
                    builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePanelExpand(panel.PanelNumber)));

                    builder.OpenElement(9, "div");
                    builder.AddAttribute(10, "class", "flex items-center gap-2");
                    builder.OpenElement(11, "i");
                    builder.AddAttribute(12, "class", $"e-icons {(isExpanded ? "e-chevron-down" : "e-chevron-right")} text-gray-500");
                    builder.CloseElement();
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "font-medium text-gray-700 dark:text-gray-300");
                    builder.AddContent(15, "Panel ");
                    builder.AddContent(16, panel.PanelNumber);
                    builder.CloseElement();
                    // The disabled label needs an actual scheduler panel, which matches the
                    // dimming rule above.
                    if (schedulerPanel != null && !schedulerPanel.IsEnabled)
                    {
                        builder.AddMarkupContent(17, "<span class=\"text-xs text-red-600 dark:text-red-400\">(Disabled)</span>");
                    }
                    builder.CloseElement();

                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "flex gap-2 text-gray-600 dark:text-gray-400");
                    builder.OpenElement(20, "span");
                    builder.AddContent(21, "RA: ");
                    // Both coordinate cells receive the same DTO. IsRa selects whether
                    // RightAscension or Declination is displayed.
                    builder.OpenComponent<CoordinateDisplay>(22);
                    builder.AddComponentParameter(23, "Dso", dso);
                    builder.AddComponentParameter(24, "IsRa", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenElement(25, "span");
                    builder.AddContent(26, "Dec: ");
                    builder.OpenComponent<CoordinateDisplay>(27);
                    builder.AddComponentParameter(28, "Dso", dso);
                    builder.AddComponentParameter(29, "IsRa", false);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenElement(30, "span");
                    builder.AddContent(31, "PA: ");
                    // Formatted with the current culture, so the decimal separator follows the
                    // user's locale.
                    builder.AddContent(32, panel.PA.ToString("F1"));
                    builder.AddMarkupContent(33, "°");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    // Expanded details with imaging goals
                    if (isExpanded && schedulerPanel != null)
                    {
                        // Details need the panel to be expanded and also to have a scheduler
                        // panel. Clicking a panel without one only flips its chevron.
                        builder.OpenElement(34, "div");
                        builder.AddAttribute(35, "class", "px-2 pb-2 space-y-1 border-t border-gray-200 dark:border-gray-600 pt-2");

                        // Goals come back with base goals first and custom goals after. The method
                        // never returns null, so the LINQ below is safe on empty input.
                        var goals = GetSortedPanelGoals(schedulerPanel);
                        var enabledGoals = goals.Where(g => g.IsEnabled).ToList();
                        // Totals count enabled goals only. For example, enabled goals of 120/240
                        // minutes and 60/60 minutes give 3.0/5.0 h, which is 60%. Disabled goals
                        // are listed but excluded.
                        double totalCompletedHours = enabledGoals.Sum(g => g.CompletedTimeMinutes / 60.0);
                        double totalGoalHours = enabledGoals.Sum(g => g.GoalTimeMinutes / 60.0);
                        // When there are no enabled goals, or the goal time adds up to zero, the
                        // result is 0% instead of a division by zero.
                        double totalPercent = totalGoalHours > 0 ? totalCompletedHours / totalGoalHours * 100 : 0;

                        if (goals.Any())
                        {
                            builder.OpenElement(36, "div");
                            builder.AddAttribute(37, "class", "text-xs space-y-0.5");

                            foreach (var goal in goals)
                            {
                                string goalOpacity = goal.IsEnabled ? "" : "opacity-40";
                                string strikeClass = goal.IsEnabled ? "" : "line-through";
                                string goalKind = goal.IsCustomGoal ? "custom" : "base";
                                // The result can go past 100. For example, 90 of 60 minutes gives
                                // 150%, which renders green. A goal of zero minutes shows 0%.
                                double goalPercent = goal.GoalTimeMinutes > 0 ? goal.CompletedTimeMinutes / (double)goal.GoalTimeMinutes * 100 : 0;

                                builder.OpenElement(38, "div");
                                builder.AddAttribute(39, "class", $"flex items-center justify-between {goalOpacity}");
                                // The tooltip repeats the disabled state shown by dimming and
                                // strike-through, and explains that the goal is left out of the
                                // totals.
                                builder.AddAttribute(40, "title", goal.IsEnabled ? $"{goalKind} goal" : $"Disabled {goalKind} goal - not counted in totals");

                                builder.OpenElement(41, "span");
                                builder.AddAttribute(42, "class", strikeClass);
                                builder.OpenElement(43, "span");
                                builder.AddAttribute(44, "class", "font-medium");
                                builder.AddContent(45, goal.FilterName);
                                builder.CloseElement();
                                builder.AddContent(46, " (");
                                builder.AddContent(47, goal.ExposureTimeSeconds);
                                // This is added as markup, so the line break renders as whitespace
                                // between the exposure and the optional Custom tag.
                                builder.AddMarkupContent(48, "s)\r\n");
                                if (goal.IsCustomGoal)
                                {
                                    builder.AddMarkupContent(49, "<span class=\"text-blue-500 dark:text-blue-400 text-[10px]\">[Custom]</span>");
                                }
                                builder.CloseElement();

                                builder.OpenElement(50, "div");
                                builder.AddAttribute(51, "class", "flex items-center gap-1");
                                builder.OpenElement(52, "span");
                                builder.AddAttribute(53, "class", strikeClass);
                                // Completed and goal times are stored in minutes and shown as
                                // hours with one decimal. For example, 90 minutes shows as 1.5.
                                builder.AddContent(54, (goal.CompletedTimeMinutes / 60.0).ToString("F1"));
                                builder.AddContent(55, "/");
                                builder.AddContent(56, (goal.GoalTimeMinutes / 60.0).ToString("F1"));
                                builder.AddContent(57, "h");
                                builder.CloseElement();
                                builder.OpenElement(58, "span");
                                // Turns green once the goal is reached or exceeded, using the same
                                // 100% threshold as the total below.
                                builder.AddAttribute(59, "class", $"text-[10px] {(goalPercent >= 100 ? "text-green-600 dark:text-green-400" : "text-gray-500")}");
                                builder.AddContent(60, "(");
                                builder.AddContent(61, goalPercent.ToString("F0"));
                                builder.AddContent(62, "%)");
                                builder.CloseElement();
                                builder.CloseElement();

                                builder.CloseElement();
                            }

                            builder.CloseElement();

                            // Totals of the enabled goals
                            builder.OpenElement(63, "div");
                            builder.AddAttribute(64, "class", "mt-2 pt-1 border-t border-gray-300 dark:border-gray-500");
                            builder.OpenElement(65, "div");
                            builder.AddAttribute(66, "class", "flex items-center justify-between text-xs font-medium");
                            builder.AddMarkupContent(67, "<span class=\"text-gray-700 dark:text-gray-300\">Total (Enabled):</span>");
                            builder.OpenElement(68, "div");
                            builder.AddAttribute(69, "class", "flex items-center gap-2");
                            builder.OpenElement(70, "span");
                            builder.AddAttribute(71, "class", "text-gray-700 dark:text-gray-300");
                            builder.AddContent(72, totalCompletedHours.ToString("F1"));
                            builder.AddContent(73, "/");
                            builder.AddContent(74, totalGoalHours.ToString("F1"));
                            builder.AddContent(75, "h");
                            builder.CloseElement();
                            builder.OpenElement(76, "span");
                            // The total's colour uses the same threshold, applied to the
                            // enabled-only percentage.
                            builder.AddAttribute(77, "class", totalPercent >= 100 ? "text-green-600 dark:text-green-400" : "text-gray-500");
                            builder.AddContent(78, "(");
                            builder.AddContent(79, totalPercent.ToString("F0"));
                            builder.AddContent(80, "%)");
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        else
                        {
                            // This appears when the scheduler panel has no goals at all, including
                            // when ImagingGoals is null.
                            builder.AddMarkupContent(81, "<div class=\"text-xs text-gray-500 dark:text-gray-400 italic\">No imaging goals</div>");
                        }

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                // Shown in place of the panel list whenever there are no panel coordinates.
                builder.AddMarkupContent(82, "<div class=\"text-xs text-gray-500 dark:text-gray-400 text-center py-2\">No panel coordinates available</div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Adds the number if it is absent and removes it if present, so the next render shows or
        /// hides that panel's goal block.
        /// </summary>
        private void TogglePanelExpand(int panelNumber)
        {
            if (_expandedPanels.Contains(panelNumber))
            {
                _expandedPanels.Remove(panelNumber);
            }
            else
            {
                _expandedPanels.Add(panelNumber);
            }
            StateHasChanged();
        }
        
        /// <summary>
        /// Returns a new list, empty when there are no goals. Base goals come first and custom
        /// goals second. Within each group, goals are ranked by filter (L, H, S, R, G, B, M as 1 to
        /// 7, any other filter as 100), then by FilterName. So a custom L goal still comes after a
        /// base B goal.
        /// </summary>
        private List<PanelImagingGoalDto> GetSortedPanelGoals(ScheduledTargetPanelDto panel)
        {
            if (panel.ImagingGoals == null || !panel.ImagingGoals.Any())
            {
                return new List<PanelImagingGoalDto>();
            }
            
            // Define filter order: L, H, S, R, G, B, M (others go last)
            var filterOrder = new Dictionary<ECameraFilter, int>
            {
                { ECameraFilter.L, 1 },
                { ECameraFilter.H, 2 },
                { ECameraFilter.S, 3 },
                { ECameraFilter.R, 4 },
                { ECameraFilter.G, 5 },
                { ECameraFilter.B, 6 },
                { ECameraFilter.M, 7 }
            };
            
            // Sort base goals by filter order
            var baseGoals = panel.ImagingGoals
                .Where(g => !g.IsCustomGoal)
                .OrderBy(g => filterOrder.ContainsKey(g.Filter) ? filterOrder[g.Filter] : 100)
                .ThenBy(g => g.FilterName)
                .ToList();
            
            // Custom goals use the same rank and name keys as base goals, so both groups follow
            // one filter sequence.
            var customGoals = panel.ImagingGoals
                .Where(g => g.IsCustomGoal)
                .OrderBy(g => filterOrder.ContainsKey(g.Filter) ? filterOrder[g.Filter] : 100) // Order by filter
                .ThenBy(g => g.FilterName) // Then by name
                .ToList();
            
            // Combine: base goals first, then custom goals
            var sortedGoals = new List<PanelImagingGoalDto>();
            // Concatenation happens only after both groups are sorted, which keeps custom goals
            // from mixing into the base ordering.
            sortedGoals.AddRange(baseGoals);
            sortedGoals.AddRange(customGoals);
            
            return sortedGoals;
        }
        
        /// <summary>
        /// Each call creates a new Guid. The DTO exists only to feed CoordinateDisplay, and its
        /// Identifier is built from the panel number.
        /// </summary>
        private DeepSkyObjectDto CreateDsoFromPanel(MosaicPanelInfo panel)
        {
            return new DeepSkyObjectDto
            {
                Id = Guid.NewGuid(),
                RightAscension = panel.RA,
                Declination = panel.Dec,
                Identifier = $"Panel {panel.PanelNumber}"
            };
        }

        /// <summary>
        /// Public so a parent can trigger the export through a component reference.
        /// </summary>
        public Task ExportToCSV() => ExportToCSV(JSRuntime, PanelCoordinates, MosaicPanelsX, SessionData.CurrentCoordinateFormat, TargetName, EquipmentName);

        /// <summary>
        /// Writes the panels as the mosaic CSV and hands it to the browser's download, also for
        /// panels that no list shows (the sky atlas's frame editor). A null or empty panel list
        /// produces no file.
        /// </summary>
        public static async Task ExportToCSV(IJSRuntime jsRuntime, List<MosaicPanelInfo>? panelCoordinates, int mosaicPanelsX, CoordinateFormat coordinateFormat, string? targetName, string? equipmentName)
        {
            // A null or empty list returns before any JavaScript call, so no file is offered.
            if (panelCoordinates == null || !panelCoordinates.Any())
                return;

            // Any exception inside, including a failing JavaScript call, is caught and logged, so
            // callers awaiting the task never see an error.
            try
            {
                var csv = new StringBuilder();
                // The header has six semicolon-separated columns. Every data row below writes the
                // same six fields in the same order.
                csv.AppendLine("Panel;X_Index;Y_Index;RA;Dec;Rotation_Degrees");

                // Rows are sorted by panel number whatever order the list has, which keeps the X
                // and Y indices in row-by-row sequence.
                foreach (var panel in panelCoordinates.OrderBy(p => p.PanelNumber))
                {
                    // Convert panel number to X and Y indices
                    int xIndex = (panel.PanelNumber - 1) % mosaicPanelsX;
                    // This maps 1-based panel numbers row by row onto 0-based indices. With
                    // mosaicPanelsX = 3, panel 5 gives X 1 and Y 1, and panel 3 gives X 2 and Y 0.
                    // A mosaicPanelsX of 0 throws DivideByZeroException, which the catch below
                    // only logs.
                    int yIndex = (panel.PanelNumber - 1) / mosaicPanelsX;
                    
                    // Format coordinates using current format
                    string formattedRA = CoordinateHelper.FormatRa(
                        ra: panel.RA,
                        format: coordinateFormat,
                        decimalPlaces: 0
                    );
                    
                    // RA and Dec both use the caller's coordinate format with zero decimal places,
                    // so the file matches what the user sees in that format.
                    string formattedDec = CoordinateHelper.FormatDec(
                        dec: panel.Dec,
                        format: coordinateFormat,
                        decimalPlaces: 0
                    );
                    
                    // Format as CSV with semicolon delimiter
                    csv.AppendLine($"{panel.PanelNumber};{xIndex};{yIndex};{formattedRA};{formattedDec};{panel.PA:F2}");
                }

                // Only spaces are replaced with underscores. A null target or equipment name falls
                // back to a fixed word, so the file name always has all its parts.
                string cleanTargetName = targetName?.Replace(" ", "_") ?? "Target";
                string cleanEquipmentName = equipmentName?.Replace(" ", "_") ?? "Equipment";
                // The date in the file name comes from the local clock, not UTC.
                string fileName = $"mosaic_{cleanTargetName}_{cleanEquipmentName}_{DateTime.Now:yyyy-MM-dd}.csv";
                
                // Download CSV using JavaScript interop
                string base64Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(csv.ToString()));
                // Base64 lets the UTF-8 bytes cross JavaScript interop as a plain string. The page
                // must provide a global downloadFile function that accepts a name, base64 data and
                // a MIME type.
                await jsRuntime.InvokeVoidAsync("downloadFile", fileName, base64Content, "text/csv");
                
            }
            catch (Exception ex)
            {
                // Only the exception message goes to the console. The stack trace is dropped and
                // the user is not notified.
                Console.WriteLine($"Error exporting mosaic CSV: {ex.Message}");
            }
        }
    }
}
