/*
 * Declares the sky atlas component's Blazor parameters: view centre, layout flags, a highlighted
 * object, session mount and rotator state, and callbacks for selection, readiness, centre changes
 * and slews. It also adds small helpers the markup can use to pick the mounted search component,
 * style the active tab, and decide whether the side panel shows.
 */
using Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Search;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.DSO;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common;

public partial class SkyAtlasComponent : ApplicationComponentBase, IDisposable
{
    #region [ Properties ]

    [Parameter]
    public double? CenterRa { get; set; }

    [Parameter]
    public double? CenterDec { get; set; }

    /// <summary>
    /// Hides the side panel only while ShowSidePanel is null, because ShouldShowSidePanel falls
    /// back to the negation of this flag.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>
    /// When set, this overrides Compact in either direction; null defers to Compact.
    /// </summary>
    [Parameter]
    public bool? ShowSidePanel { get; set; }

    [Parameter]
    public bool ShowConstellations { get; set; } = false;

    [Parameter]
    public DeepSkyObjectDto? HighlightObject { get; set; }

    [Parameter]
    public EventCallback<DeepSkyObjectDto?> OnObjectSelected { get; set; }

    [Parameter]
    public EventCallback OnInteractiveReady { get; set; }

    [Parameter]
    public EventCallback<(double, double)> OnCenterCoordinatesChanged { get; set; }

    [Parameter]
    public bool EnableLiveCenterCoordinatesDuringInteraction { get; set; }

    [Parameter]
    public bool EnableCommunityTargetBrowse { get; set; }


    [Parameter]
    public bool SessionMode { get; set; }

    [Parameter]
    public double? MountRaHours { get; set; }

    [Parameter]
    public double? MountDec { get; set; }

    [Parameter]
    public Guid? SessionEquipmentId { get; set; }

    [Parameter]
    public Guid? SessionObservatoryId { get; set; }

    /// <summary>
    /// Current rotator mechanical angle (degrees).
    /// </summary>
    [Parameter]
    public double? RotatorAngle { get; set; }

    /// <summary>
    /// Raised with the target right ascension (hours), declination (degrees) and whether
    /// the host should sync the mount before slewing.
    /// </summary>
    [Parameter]
    public EventCallback<(double RaHours, double DecDegrees, bool ApproveSync)> OnSlewRequested { get; set; }

    #endregion

    #region [ Method ]

    /// <summary>
    /// Returns whichever <see cref="DeepSkyObjectsSearch"/> instance is currently mounted —
    /// popup or sidebar. Returns <c>null</c> when neither is mounted.
    /// </summary>
    private DeepSkyObjectsSearch? dsoSearchComponent =>
        _showSearchPopup && _popupDsoSearchComponent != null
            ? _popupDsoSearchComponent
            : _sidePanelDsoSearchComponent ?? _popupDsoSearchComponent;

    /// <summary>
    /// Adds the active modifier only when the index matches _skyAtlasTabIndex; for example, tab 1
    /// while _skyAtlasTabIndex is 1 yields "am-tab-button am-tab-button--active", and tab 0 yields
    /// "am-tab-button".
    /// </summary>
    private string GetSkyAtlasTabClass(int tabIndex) =>
        _skyAtlasTabIndex == tabIndex
            ? "am-tab-button am-tab-button--active"
            : "am-tab-button";

    /// <summary>
    /// For example, null with Compact true gives false, and true with Compact true gives true.
    /// </summary>
    private bool ShouldShowSidePanel() => ShowSidePanel ?? !Compact;

    #endregion
}
