/*
 * Shows the parent's runtime stop safety policies as a paged grid and passes edit, copy and delete
 * actions back through callbacks. The component holds only the current page and page size. The
 * page count and the visible slice are recomputed from Policies each time they are read.
 * OnPageChanged sets both values, then re-renders.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Components.Pages.Settings.RuntimeSafety
{
    public partial class RuntimeSafetyPoliciesGridView : ApplicationComponentBase
    {
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        [Parameter]
        public List<RuntimeStopSafetyPolicyDto> Policies { get; set; } = new();

        [Parameter]
        public EventCallback<RuntimeStopSafetyPolicyDto> OnEdit { get; set; }

        [Parameter]
        public EventCallback<RuntimeStopSafetyPolicyDto> OnCopy { get; set; }

        [Parameter]
        public EventCallback<RuntimeStopSafetyPolicyDto> OnDelete { get; set; }

        private int _currentPage = 1;
        private int _pageSize = 10;
        /// <summary>
        /// Rounds the page count up, so 25 policies at 10 per page give 3 pages; a null list gives
        /// 0.
        /// </summary>
        private int _totalPages => (int)Math.Ceiling((double)(Policies?.Count ?? 0) / _pageSize);

        /// <summary>
        /// The page number starts at 1, so page 3 at size 10 skips 20 policies and takes the last 5
        /// of 25.
        /// </summary>
        private List<RuntimeStopSafetyPolicyDto> _pagedPolicies =>
            Policies?.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList() ?? new();

        private Task OnPageChanged((int Page, int PageSize) args)
        {
            _currentPage = args.Page;
            _pageSize = args.PageSize;
            StateHasChanged();
            return Task.CompletedTask;
        }

        private static string GetRuleNames(RuntimeStopSafetyPolicyDto policy)
        {
            // Keeps at most three enabled rules with non-blank names; a null policy or null rules
            // leaves an empty list, which shows the fallback text.
            var names = policy?.Rules?
                .Where(r => r.IsEnabled && !string.IsNullOrWhiteSpace(r.Name))
                .Select(r => r.Name)
                .Take(3)
                .ToList() ?? new List<string>();

            return names.Count == 0 ? "No active rule names" : string.Join(", ", names);
        }
    }
}
