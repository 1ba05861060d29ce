/*
 * Holds the state for a search filter component: multi-select and slider references, a cached
 * search response, a cancellation token source and two flags.
 */
using Blazor.Services;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.DSO;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Grids;
using System.ComponentModel.DataAnnotations;
using FluentValidation;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;

public partial class DeepSkyObjectFilterContent : Blazor.UI.RCL.Services.ApplicationComponentBase, IDisposable
{
    /// <summary>
    /// Each multi-select keeps its selected value as a list of strings, while its second type
    /// argument is the kind of item listed in its popup.
    /// </summary>
    private SfMultiSelect<List<string>, string> _catalogsSelect;
    private SfMultiSelect<List<string>, ObjectTypeDisplayDto> _objectTypesSelect;
    private SfMultiSelect<List<string>, ConstellationDisplayDto> _constellationsSelect;
    private DeepSkyObjectSearchResponseDto _cachedSearchResponse;
    private CancellationTokenSource _countCancellationTokenSource;
    private bool _seasonalCacheWasBuilding;
    private bool _autoSearchOnQuickFilter;
    /// <summary>
    /// Each slider's value is a double array, the form Syncfusion sliders use for a range with
    /// lower and upper bounds.
    /// </summary>
    private SfSlider<double[]> sliderRA;
    private SfSlider<double[]> sliderDEC;
}
