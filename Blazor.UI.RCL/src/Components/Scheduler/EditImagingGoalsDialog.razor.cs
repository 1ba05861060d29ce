/*
 * Declares the private state of a partial dialog component: a Syncfusion dialog reference, the
 * scheduled target, saving and panel-selection flags, sky-atlas framing coordinates, and mosaic
 * settings.
 */
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO;
using Shared.Model.DTO.Scheduler;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Lists;

namespace Blazor.UI.RCL.Components.Scheduler;

public partial class EditImagingGoalsDialog : ApplicationComponentBase
{
    #region Private fields
    SfDialog? _dialog;
    ScheduledTargetDto? _target;
    bool _useCustomPanelGoals;
    bool _isSaving;

    // Per-panel filter state
    int? _selectedPanelNumber;
    bool _isAllPanelsSelected;

    /// <summary>
    /// Stays null until a sky atlas component is assigned, so uses must check for null.
    /// </summary>
    SkyAtlasComponent? _framingSkyAtlas;
    bool _showFramingEditor;
    bool _showMosaicConfiguration;
    bool _framingSkyAtlasNeedsRefresh;
    bool _framingSkyAtlasPreserveViewOnRefresh;
    bool _isMobilePlatform;
    double _framingRightAscension;
    double _framingDeclination;
    /// <summary>
    /// Unlike the plain double slider value below, this is nullable, so a missing position angle
    /// differs from zero.
    /// </summary>
    double? _framingPa;
    double _framingPaSliderValue;
    bool _framingOverlayFollowsPan;
    Guid? _selectedFramingCompareContributorUserId;

    // Mosaic configuration state
    bool _isMosaic;
    bool _mosaicUseRotator;
    /// <summary>
    /// A second mosaic flag held beside _isMosaic, which lets the two values be compared.
    /// </summary>
    bool _originalIsMosaic;
    #endregion
}
