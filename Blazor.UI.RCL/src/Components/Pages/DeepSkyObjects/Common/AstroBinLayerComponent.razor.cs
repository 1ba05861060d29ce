/*
 * Lets the user find AstroBin images for deep-sky objects and show them as overlays on the sky
 * view, by DSO name, by AstroBin image id or URL, or by the object nearest the current view
 * centre. Every search path ends in AddAndActivateAstroBinImages or its inline twin in
 * SearchAndAddAstroBinImageForDSO, then in SelectAstroBinLayer, which readies the image and either
 * adds an overlay through JavaScript interop or flips the visibility of an existing one. Three
 * pieces of state work together: _availableAstroBinLayers is the persisted list of cached layers,
 * _loadedAstroBinLayerIds holds the layers already handed to JavaScript, and
 * _visibleAstroBinLayerIds is the subset currently shown. The render tree is built by hand in
 * BuildRenderTree from these fields, so any handler that changes them must re-render. Saved layers
 * and the two preferences are read once, in OnInitializedAsync, before the first interaction.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Shared.Model.DTO.AstroBin;
using Shared.Model.DTO.DSO;
using Shared.Services.Astronomy.Interfaces;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

// Syncfusion using statements
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.SplitButtons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Schedule;
using Syncfusion.Blazor.Notifications;

using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using KeyboardEventArgs = Microsoft.AspNetCore.Components.Web.KeyboardEventArgs;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Common
{
    /// <summary>
    /// Hand-written render tree plus handlers; all UI state lives in the private fields below and
    /// every handler that changes them ends with StateHasChanged so the tree is rebuilt from them.
    /// </summary>
    public class AstroBinLayerComponent : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private Blazor.UI.RCL.Services.IUrlLauncherService UrlLauncherService { get; set; }
        [Inject] private Blazor.Services.View.Events.Interfaces.INotificationEventService _notificationEventService { get; set; }
        [Inject] private Blazor.Services.Api.DSO.Interfaces.IDeepSkyObjectSearchApiService DeepSkyObjectSearchApiService { get; set; }
        [Inject] private IAstronomyService AstronomyService { get; set; }
        [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; }
        [Inject] private Blazor.Services.Api.Settings.UserPreferenceService UserPreferenceService { get; set; }
        [Inject] private Blazor.Services.Api.AstroBin.IAstroBinApiService AstroBinApiService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }
        [Parameter] public EventCallback<AstroBinImageDto> OnImageSelected { get; set; }
        [Parameter] public EventCallback<AstroBinImageDto> OnImageDeselected { get; set; }
        /// <summary>
        /// Element id passed to the getAladinPosition interop call to read the current view centre;
        /// defaults to the sky view's standard container id.
        /// </summary>
        [Parameter] public string AladinDivId { get; set; } = "aladin-lite-div";
        /// <summary>
        /// Raised after AlignFOVsToImage has rewritten the rotation of the session equipment, so
        /// the parent can redraw its equipment overlays from the changed values.
        /// </summary>
        [Parameter] public EventCallback OnUpdateEquipmentOverlays { get; set; }
        /// <summary>
        /// Image fetched by LoadAstroBinImage and waiting for AddAstroBinOverlay;
        /// AddAstroBinOverlay sets it back to null once the image is added to the list.
        /// </summary>
        private AstroBinImageDto _astroBinImageData;
        private bool _isLoadingAstroBinImage = false;
        /// <summary>
        /// Preference key under which the layer list is stored, in the form produced by
        /// CreatePersistableAstroBinLayer.
        /// </summary>
        private const string AstroBinLayersKey = "astrobin-layers";
        /// <summary>
        /// Number of images requested from GetBestImagesForSubjectAsync per subject search, so one
        /// DSO search adds at most two layers.
        /// </summary>
        private const int DefaultImageCount = 2;
        /// <summary>
        /// Id of the equipment chosen in the Smart FOV dropdown, kept as a string and matched
        /// against e.Id.ToString(); null or empty means searches are sent without FOV limits.
        /// </summary>
        private string _selectedEquipmentId;
        private bool _isLoadingAstroBin = false;
        /// <summary>
        /// Created at the start of a nearby or identifier load and disposed and nulled in that
        /// load's finally block, so it is null whenever no such load runs; its token goes to the
        /// nearby DSO searches.
        /// </summary>
        private CancellationTokenSource _astroBinCancellationTokenSource;
        private bool _showDSOSelectionDialog = false;
        private bool _showAdvancedSearch = false;
        private bool _showAstroBinSettingsMenu = false;
        /// <summary>
        /// Passed to the overlay factory when an overlay is first created, so a change only affects
        /// layers added after it; persisted under AstroBinQualityKey and defaulting to true.
        /// </summary>
        private bool _useFullQuality = true;
        private const string AstroBinQualityKey = "astrobin-image-quality";
        private const string DSOSelectionModeKey = "astrobin-dso-selection-mode"; // true = auto, false = manual

        private string _astroBinImageId = "";
        private string _astroBinErrorMessage = string.Empty;
        /// <summary>
        /// Opacity given to every newly created overlay through CreateAstroBinOverlayData.
        /// </summary>
        private double _astroBinOpacity = 0.7;
        /// <summary>
        /// Cached layers shown in the browser; loaded from preferences at start-up and saved after
        /// every add, delete or tag change. Entries are unique by Id because each add path checks
        /// Any(l =&gt; l.Id == ...) first.
        /// </summary>
        private List<AstroBinImageDto> _availableAstroBinLayers = new List<AstroBinImageDto>();
        /// <summary>
        /// Ids whose overlay was added with addAstroBinImageOverlay and not yet removed; every
        /// removal path calls removeAstroBinImageOverlay with the same "astrobin_{id}" name before
        /// dropping the id.
        /// </summary>
        private HashSet<int> _loadedAstroBinLayerIds = new HashSet<int>();
        /// <summary>
        /// Ids currently shown; only ever added together with, or after, the id in
        /// _loadedAstroBinLayerIds and removed whenever that id is removed, so it stays a subset of
        /// the loaded set.
        /// </summary>
        private HashSet<int> _visibleAstroBinLayerIds = new HashSet<int>();
        /// <summary>
        /// Set from whether _visibleAstroBinLayerIds has any entry after toggling a layer, deleting
        /// a layer or unloading or deleting the selection.
        /// </summary>
        private bool _isAstroBinLayerVisible = true;
        /// <summary>
        /// Progress text shown by RenderLoadingStatus, which draws it only while _isLoadingAstroBin
        /// is true and the text is not empty.
        /// </summary>
        private string _astroBinLoadingStatus = string.Empty;
        private string _manualSearchId = string.Empty;
        /// <summary>
        /// Chooses how LoadAstroBinForManualId reads the manual input: true sends it to the DSO
        /// name search, false treats it as an AstroBin image id or URL.
        /// </summary>
        private bool _searchBySubject = true;
        private string _imageSearchText = string.Empty;
        /// <summary>
        /// Ids ticked with the card checkboxes; kept apart from the loaded and visible sets, and
        /// its emptiness decides whether the header offers bulk delete and whether unload acts on
        /// the selection or on everything.
        /// </summary>
        private HashSet<int> _selectedImageIds = new HashSet<int>();
        /// <summary>
        /// Tag editor text per image id. ShowTagInput creates the entry before the editor is drawn,
        /// and RenderTagInput indexes it directly, so the editor must never be shown without going
        /// through ShowTagInput.
        /// </summary>
        private Dictionary<int, string> _tagInputs = new Dictionary<int, string>();
        private Dictionary<int, bool> _showTagInput = new Dictionary<int, bool>();
        private bool _useAutoMode = true;
        /// <summary>
        /// Rows handed to the DSO selection dialog; filled from the nearby search or the last
        /// session search, and set to null when the dialog closes.
        /// </summary>
        private List<DeepSkyObjectSearchResultDto> _selectionDsos = new List<DeepSkyObjectSearchResultDto>();

        /// <summary>
        /// Re-evaluated on every access, so the header count and the card list each run the filter
        /// against the current search text.
        /// </summary>
        private IEnumerable<AstroBinImageDto> _filteredAstroBinLayers => FilterAstroBinLayers();

        /// <summary>
        /// Public entry point for the parent to add and activate images for a DSO; unlike
        /// LoadAstroBinForDSOIdentifier it sets no loading state and shows no progress text.
        /// </summary>
        public async Task SelectDSOAsync(string dsoIdentifier)
        {
            await SearchAndAddAstroBinImageForDSO(dsoIdentifier);
        }

        protected override async Task OnInitializedAsync()
        {
            // Each loader catches and logs its own exceptions, so a failing preference read leaves
            // that field at its initial value and never stops the steps after it.
            await LoadSavedAstroBinLayers();
            await LoadImageQualityPreference();
            await LoadDSOSelectionModePreference();
            await base.OnInitializedAsync();
        }

        #region Rendering

        /// <summary>
        /// The outer div closes the settings menu on any click that bubbles up to it; the search
        /// section stops that bubbling for clicks inside it. The selection dialog is emitted after
        /// the outer div, as a sibling, so clicks in the dialog never reach that handler.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h-full overflow-y-auto max-h-[calc(80vh-50px)]");
            // Any click that reaches this element hides the settings menu, which is how a click
            // elsewhere in the panel dismisses it.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAstroBinMenus));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "p-4 space-y-4");
            RenderSearchSection(builder);
            RenderLoadingStatus(builder);
            builder.CloseElement();

            RenderImageBrowser(builder);
            builder.CloseElement();

            RenderDSOSelectionDialog(builder);
        }

        /// <summary>
        /// Marks onclick on the element that is currently open so the click does not bubble to
        /// ancestor handlers such as the outer div's menu closer.
        /// </summary>
        private static void StopClickPropagation(RenderTreeBuilder builder, int sequence)
            => Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, sequence, "onclick", true);

        /// <summary>
        /// Emits an SfButton with fixed sequence numbers; used for the small icon buttons on the
        /// layer cards and in the tag editor.
        /// </summary>
        private static void RenderIconButton(RenderTreeBuilder builder, string cssClass, string iconCss, EventCallback<MouseEventArgs> onClick, string title)
        {
            builder.OpenComponent<SfButton>(900);
            builder.AddComponentParameter(901, "CssClass", cssClass);
            builder.AddComponentParameter(902, "IconCss", iconCss);
            builder.AddComponentParameter(903, "onclick", onClick);
            builder.AddComponentParameter(904, "Title", title);
            builder.CloseComponent();
        }

        private void RenderSearchSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "section");
            builder.AddAttribute(11, "class", "rounded-xl border border-slate-200 bg-white/90 p-4 shadow-sm dark:border-slate-700 dark:bg-slate-900/80");
            // Without this, clicking the settings button would also run CloseAstroBinMenus on the
            // outer div and hide the menu right after ToggleAstroBinSettingsMenu opened it.
            StopClickPropagation(builder, 12);

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex items-start justify-between gap-3");
            builder.AddMarkupContent(15, "<div class=\"min-w-0\"><h3 class=\"text-base font-semibold text-slate-900 dark:text-white\">AstroBin Search</h3><p class=\"mt-1 text-sm text-slate-500 dark:text-slate-400\">Search by DSO name or paste an AstroBin URL / image id.</p></div>");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "relative");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "am-btn-secondary am-btn-icon");
            builder.AddAttribute(21, "title", localizer["Settings"].Value);
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAstroBinSettingsMenu));
            builder.AddMarkupContent(23, "<span class=\"e-icons e-settings\"></span>");
            builder.CloseElement();

            // Each menu item's handler flips its setting, saves it and closes the menu itself,
            // since clicks in here cannot reach the outer close handler.
            if (_showAstroBinSettingsMenu)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "am-menu absolute right-0 top-[calc(100%+0.35rem)] z-20 min-w-[15rem] p-2");
                RenderSettingsMenuItem(builder, ToggleAstroBinQualityAsync, "e-icons e-image", "Full quality", localizer["AstroBinImageQualityHint"].Value, _useFullQuality);
                RenderSettingsMenuItem(builder, ToggleAstroBinModeAsync, "e-icons e-location", "Auto nearby mode", GetAstroBinSelectionModeHint(), _useAutoMode);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "mt-4 space-y-3");
            RenderSearchTypeOptions(builder);
            RenderManualSearchInput(builder);
            RenderSearchExamples(builder);
            RenderAdvancedSearch(builder);

            // The cancel button exists only while a nearby or identifier load is running;
            // CancelAstroBinLoading signals the current token and clears the loading flag.
            if (_isLoadingAstroBin)
            {
                builder.OpenComponent<SfButton>(28);
                builder.AddComponentParameter(29, "CssClass", "w-full");
                builder.AddComponentParameter(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAstroBinLoading));
                builder.AddComponentParameter(31, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(32, "<span class=\"e-icons e-close\"></span>\n");
                    content.AddContent(33, localizer["Cancel"].Value);
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The On/Off label is taken from isOn at render time, so it changes once the handler flips
        /// the field and the tree is rebuilt.
        /// </summary>
        private void RenderSettingsMenuItem(RenderTreeBuilder builder, Func<Task> onClick, string iconCss, string label, string hint, bool isOn)
        {
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "am-menu__item flex items-start justify-between gap-3");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));

            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "inline-flex items-center gap-2");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", iconCss);
            builder.CloseElement();
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "text-left");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "block");
            builder.AddContent(52, label);
            builder.CloseElement();
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "block text-[11px] font-normal text-slate-500 dark:text-slate-400");
            builder.AddContent(55, hint);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "text-xs font-semibold text-sky-600 dark:text-sky-300");
            builder.AddContent(58, isOn ? "On" : "Off");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderSearchTypeOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "flex flex-wrap gap-3");
            // The DSO-name radio carries "true" and the id/URL radio "false"; both report into the
            // same _searchBySubject flag.
            RenderSearchTypeRadio(builder, "true", localizer["DSOName"].Value);
            RenderSearchTypeRadio(builder, "false", localizer["AstroBinImageIDorURL"].Value);
            builder.CloseElement();
        }

        private void RenderSearchTypeRadio(RenderTreeBuilder builder, string value, string label)
        {
            builder.OpenComponent<SfRadioButton<bool>>(62);
            builder.AddComponentParameter(63, "Name", "searchType");
            builder.AddComponentParameter(64, "Value", value);
            builder.AddComponentParameter(65, "Label", label);
            builder.AddComponentParameter(66, "CssClass", "text-sm");
            builder.AddComponentParameter(67, "Checked", _searchBySubject);
            // Stores the reported checked state and clears the manual input through
            // OnSearchTypeChanged, so text typed for one search type is not run as the other.
            builder.AddComponentParameter(68, "CheckedChanged", EventCallback.Factory.Create<bool>(this, isChecked =>
            {
                _searchBySubject = isChecked;
                OnSearchTypeChanged();
            }));
            builder.AddComponentParameter(69, "CheckedExpression", (System.Linq.Expressions.Expression<Func<bool>>)(() => _searchBySubject));
            builder.CloseComponent();
        }

        private void RenderManualSearchInput(RenderTreeBuilder builder)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "flex gap-2");

            builder.OpenComponent<SfTextBox>(72);
            builder.AddComponentParameter(73, "CssClass", "flex-1");
            // Placeholder follows _searchBySubject, the same flag that decides how
            // LoadAstroBinForManualId treats the input.
            builder.AddComponentParameter(74, "Placeholder", GetAstroBinManualSearchPlaceholder());
            // Input and search button are both disabled while a load runs, so a second manual
            // search cannot start over a running one.
            builder.AddComponentParameter(75, "Enabled", !_isLoadingAstroBin);
            builder.AddComponentParameter(76, "Value", _manualSearchId);
            builder.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _manualSearchId = value));
            builder.AddComponentParameter(78, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _manualSearchId));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(79);
            builder.AddComponentParameter(80, "CssClass", "e-primary");
            builder.AddComponentParameter(81, "IconCss", "e-icons e-search");
            builder.AddComponentParameter(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAstroBinForManualId));
            builder.AddComponentParameter(83, "Disabled", _isLoadingAstroBin);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderSearchExamples(RenderTreeBuilder builder)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "rounded-lg bg-sky-50 px-3 py-2 text-xs text-sky-800 dark:bg-sky-900/20 dark:text-sky-200");
            builder.OpenElement(87, "span");
            builder.OpenElement(88, "strong");
            builder.AddContent(89, localizer["Examples"].Value);
            builder.AddContent(90, ":");
            builder.CloseElement();
            // Example text switches with the search type: object names in name mode, a URL and a
            // short id in id/URL mode.
            builder.AddContent(91, _searchBySubject
                ? " M31, IC 1396, Messier 87, Horsehead Nebula"
                : " `https://app.astrobin.com/?i=z3v9ez` or `z3v9ez`");
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderAdvancedSearch(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "border-t border-slate-200 pt-3 dark:border-slate-700");

            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "am-btn-secondary px-3 py-2 text-sm font-medium");
            builder.AddAttribute(105, "aria-expanded", _showAdvancedSearch);
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAdvancedSearch));
            builder.AddMarkupContent(107, "<span>Advanced Search</span>\n");
            builder.OpenElement(108, "i");
            builder.AddAttribute(109, "class", $"e-icons {(_showAdvancedSearch ? "e-chevron-up" : "e-chevron-down")} text-xs");
            builder.CloseElement();
            builder.CloseElement();

            if (_showAdvancedSearch)
            {
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "mt-3 space-y-3 rounded-xl border border-slate-200 bg-slate-50/80 p-3 dark:border-slate-700 dark:bg-slate-800/50");

                // In auto mode the nearby button loads images for one closest popular DSO
                // directly; otherwise it opens the selection dialog.
                if (_useAutoMode)
                {
                    builder.AddMarkupContent(112, "<div class=\"rounded-lg border border-sky-200 bg-sky-50 px-3 py-2 text-xs text-sky-800 dark:border-sky-700 dark:bg-sky-900/20 dark:text-sky-200\"><span class=\"mr-2 e-icons e-location\"></span>\n<span>Auto nearby mode is active for advanced search.</span></div>");
                }

                RenderEquipmentFilter(builder);
                RenderNearbySearchButtons(builder);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderEquipmentFilter(RenderTreeBuilder builder)
        {
            builder.OpenElement(115, "div");

            builder.OpenElement(116, "label");
            builder.AddAttribute(117, "class", "block text-xs font-semibold uppercase tracking-[0.14em] text-slate-500 dark:text-slate-400");
            builder.AddContent(118, localizer["SmartFOVFilter"].Value);
            builder.CloseElement();

            // Dropdown over SessionData.Equipments bound by Id and shown by DisplayStringCompact;
            // the chosen Id arrives as a string and is compared with e.Id.ToString() in the search
            // methods. Clearing it sets the value to null, which removes the FOV limit.
            builder.OpenComponent<SfDropDownList<string, Shared.Model.DTO.Settings.EquipmentDto>>(119);
            builder.AddComponentParameter(120, "DataSource", SessionData.Equipments);
            builder.AddComponentParameter(121, "ShowClearButton", true);
            builder.AddComponentParameter(122, "CssClass", "w-full !mt-2");
            builder.AddComponentParameter(123, "Value", _selectedEquipmentId);
            builder.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedEquipmentId = value));
            builder.AddComponentParameter(125, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _selectedEquipmentId));
            builder.AddComponentParameter(126, "ChildContent", (RenderFragment)(fields =>
            {
                fields.OpenComponent<DropDownListFieldSettings>(127);
                fields.AddComponentParameter(128, "Value", "Id");
                fields.AddComponentParameter(129, "Text", "DisplayStringCompact");
                fields.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(130, "p");
            builder.AddAttribute(131, "class", "mt-1 text-xs text-slate-500 dark:text-slate-400");
            builder.AddContent(132, localizer["AstrobinFOVFilterHint"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderNearbySearchButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "flex flex-wrap gap-2");

            builder.OpenElement(137, "button");
            builder.AddAttribute(138, "type", "button");
            builder.AddAttribute(139, "class", "am-action-btn am-action-btn--primary");
            // Runs LoadAstroBinForClosestDSO, whose branch depends on _useAutoMode at the moment
            // of the click.
            builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAstroBinForClosestDSO));
            builder.AddAttribute(141, "disabled", _isLoadingAstroBin);
            builder.AddMarkupContent(142, "<span class=\"e-icons e-location\" aria-hidden=\"true\"></span>\n");
            builder.OpenElement(143, "span");
            builder.AddContent(144, $"{localizer["Search"]} {localizer["Nearby"]}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(145, "button");
            builder.AddAttribute(146, "type", "button");
            builder.AddAttribute(147, "class", "am-action-btn");
            // Opens the dialog over the results of the last DSO search kept in SessionData, with
            // no new query.
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDSOSearchResultsSelectionDialog));
            builder.AddAttribute(149, "disabled", _isLoadingAstroBin);
            builder.AddMarkupContent(150, "<span class=\"e-icons e-dropdown-list\" aria-hidden=\"true\"></span>\n");
            builder.OpenElement(151, "span");
            builder.AddContent(152, localizer["SelectFromSearchResults"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderLoadingStatus(RenderTreeBuilder builder)
        {
            // Draws nothing unless a load is running and a status text is set.
            if (!_isLoadingAstroBin || string.IsNullOrEmpty(_astroBinLoadingStatus))
                return;

            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "rounded-xl border border-blue-200 bg-blue-50 p-3 dark:border-blue-700 dark:bg-blue-900/20");
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "flex items-center");
            builder.AddMarkupContent(164, "<span class=\"mr-2\">⏳</span>\n");
            builder.OpenElement(165, "span");
            builder.AddAttribute(166, "class", "text-blue-800 dark:text-blue-200");
            builder.AddContent(167, _astroBinLoadingStatus);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderImageBrowser(RenderTreeBuilder builder)
        {
            // Taken from the unfiltered list, so the search box and header buttons stay visible
            // even when the filter text matches no layer.
            var hasLayers = _availableAstroBinLayers.Any();

            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "p-4");
            RenderImageBrowserHeader(builder, hasLayers);

            if (hasLayers)
            {
                builder.OpenElement(230, "div");
                builder.AddAttribute(231, "class", "mb-3");
                builder.OpenComponent<SfTextBox>(232);
                builder.AddComponentParameter(233, "CssClass", "w-full");
                builder.AddComponentParameter(234, "Placeholder", localizer["SearchImages"].Value);
                builder.AddComponentParameter(235, "Input", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, FilterImages));
                builder.AddComponentParameter(236, "ShowClearButton", true);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "space-y-3");
                // OrderByDescending on a bool puts loaded layers first, and LINQ ordering is
                // stable, so each group keeps list order. Example: A (not loaded), B (loaded), C
                // (loaded) renders as B, C, A.
                foreach (var layer in _filteredAstroBinLayers.OrderByDescending(l => _loadedAstroBinLayerIds.Contains(l.Id)))
                {
                    RenderLayerCard(builder, layer);
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(245, "div");
                builder.AddAttribute(246, "class", "text-center py-8");
                builder.AddMarkupContent(247, "<span class=\"text-gray-400 text-4xl mb-2 block\"><i class=\"e-icons e-image\" aria-hidden=\"true\"></i></span>\n");
                builder.OpenElement(248, "p");
                builder.AddAttribute(249, "class", "text-gray-500 dark:text-gray-400");
                builder.AddContent(250, localizer["AstroBinHintNoImages"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderImageBrowserHeader(RenderTreeBuilder builder, bool hasLayers)
        {
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "flex flex-wrap gap-2 items-center justify-between font-bold mb-2");

            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "flex-1 items-center");
            builder.AddMarkupContent(209, "<span class=\"e-icon e-photo mr-2\"></span>\n");
            // Counts filtered layers, not all cached ones, next to the number of visible layers;
            // e.g. 5 cached, filter matching 2, one shown gives "(2) - 1".
            builder.AddContent(210, $"{localizer["BrowseImages"]} ({_filteredAstroBinLayers.Count()}) - {_visibleAstroBinLayerIds.Count} {localizer["Active"]}");
            builder.CloseElement();

            if (hasLayers)
            {
                var hasSelection = _selectedImageIds.Any();

                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "flex gap-2");

                if (hasSelection)
                {
                    builder.OpenComponent<SfButton>(213);
                    builder.AddComponentParameter(214, "CssClass", "e-danger e-small");
                    builder.AddComponentParameter(215, "IconCss", "e-icons e-trash");
                    builder.AddComponentParameter(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelectedImages));
                    builder.AddComponentParameter(217, "Content", $"{localizer["Delete"]} {localizer["Selected"]} ({_selectedImageIds.Count})");
                    builder.CloseComponent();
                }

                // With a checkbox selection the button unloads only those layers; with none it
                // unloads every loaded overlay.
                Func<Task> unloadAction = hasSelection ? UnloadSelectedImages : UnloadAllImages;
                builder.OpenComponent<SfButton>(218);
                builder.AddComponentParameter(219, "CssClass", "e-danger e-small");
                builder.AddComponentParameter(220, "IconCss", "e-icons e-close");
                builder.AddComponentParameter(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, unloadAction));
                builder.AddComponentParameter(222, "Content", hasSelection
                    ? $"{localizer["Unload"]} {localizer["Selected"]} ({_selectedImageIds.Count})"
                    : localizer["UnloadAll"].Value);
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderLayerCard(RenderTreeBuilder builder, AstroBinImageDto layer)
        {
            // Drives the blue card style, the Active badge and whether the align button is
            // offered.
            var isVisible = _visibleAstroBinLayerIds.Contains(layer.Id);

            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", $"border {(isVisible ? "border-blue-500 bg-blue-50 dark:bg-blue-900/20" : "border-gray-200 dark:border-gray-600")} rounded-lg p-3 hover:bg-gray-50 dark:hover:bg-gray-700 transition-colors");

            builder.OpenElement(302, "div");
            builder.AddAttribute(303, "class", "flex items-start space-x-2");

            builder.OpenElement(304, "div");
            builder.AddAttribute(305, "class", "flex-shrink-0 pt-1");
            // Keeps checkbox clicks from bubbling to the ancestor handlers, including the outer
            // menu-closing div.
            StopClickPropagation(builder, 306);
            builder.OpenComponent<SfCheckBox<bool>>(307);
            builder.AddComponentParameter(308, "Checked", _selectedImageIds.Contains(layer.Id));
            builder.AddComponentParameter(309, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Buttons.ChangeEventArgs<bool>>(this, args => ToggleImageSelection(layer.Id, args.Checked)));
            builder.AddComponentParameter(310, "CssClass", "!m-0");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(311, "div");
            builder.AddAttribute(312, "class", "flex items-start space-x-2 flex-1 cursor-pointer");
            // Clicking the card body loads the overlay on first use and flips its visibility
            // afterwards; see SelectAstroBinLayer.
            builder.AddAttribute(313, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAstroBinLayer(layer)));

            if (!string.IsNullOrEmpty(layer.UrlThumb))
            {
                builder.OpenElement(314, "img");
                builder.AddAttribute(315, "src", layer.UrlThumb);
                builder.AddAttribute(316, "alt", layer.Title);
                builder.AddAttribute(317, "class", "w-12 h-12 object-cover rounded flex-shrink-0");
                builder.CloseElement();
            }

            builder.OpenElement(318, "div");
            builder.AddAttribute(319, "class", "flex-1 min-w-0");
            builder.OpenElement(320, "h5");
            builder.AddAttribute(321, "class", "text-sm font-medium text-gray-900 dark:text-white");
            builder.AddContent(322, layer.Title);
            builder.CloseElement();

            RenderLayerAuthor(builder, layer);
            RenderLayerDetails(builder, layer);
            RenderLayerSubjects(builder, layer);
            RenderLayerTags(builder, layer);
            RenderLayerStatus(builder, layer, isVisible);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // GetValueOrDefault treats images that never opened the editor as closed.
            if (_showTagInput.GetValueOrDefault(layer.Id, false))
            {
                RenderTagInput(builder, layer);
            }

            RenderLayerActions(builder, layer, isVisible);

            builder.CloseElement();
        }

        private void RenderLayerAuthor(RenderTreeBuilder builder, AstroBinImageDto layer)
        {
            builder.OpenElement(330, "div");
            builder.AddAttribute(331, "class", "flex items-center justify-between mt-1");

            if (!string.IsNullOrEmpty(layer.User))
            {
                builder.OpenElement(332, "span");
                builder.AddAttribute(333, "class", "text-xs text-gray-600 dark:text-gray-400");
                builder.AddContent(334, $"{localizer["by"]} {layer.User}");
                builder.CloseElement();
            }

            // Likes are shown only when above zero.
            if (layer.Likes > 0)
            {
                builder.OpenElement(335, "div");
                builder.AddAttribute(336, "class", "flex items-center");
                builder.AddMarkupContent(337, "<span class=\"e-icons e-thumbs-up text-xs mr-1\"></span>\n");
                builder.OpenElement(338, "span");
                builder.AddAttribute(339, "class", "text-xs text-gray-600 dark:text-gray-400");
                builder.AddContent(340, layer.Likes);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderLayerDetails(RenderTreeBuilder builder, AstroBinImageDto layer)
        {
            builder.OpenElement(345, "div");
            builder.AddAttribute(346, "class", "text-xs text-gray-500 dark:text-gray-400 mt-1 space-y-1");

            // Coordinates are shown only when both RA and Dec are present, to two decimals in
            // degrees.
            if (layer.RightAscension.HasValue && layer.Declination.HasValue)
            {
                builder.OpenElement(347, "p");
                builder.AddAttribute(348, "class", "truncate");
                builder.AddContent(349, $"RA: {layer.RightAscension.Value:F2}° Dec: {layer.Declination.Value:F2}°");
                builder.CloseElement();
            }

            // FOV needs pixel scale, width and height, the same three values GetFormattedFOV
            // checks before computing.
            if (layer.PixelScale.HasValue && layer.Width.HasValue && layer.Height.HasValue)
            {
                builder.OpenElement(350, "p");
                builder.AddAttribute(351, "class", "truncate");
                builder.AddContent(352, $"{localizer["FOV"]}: {GetFormattedFOV(layer)} ( {layer.PixelScale.Value:F2} \"/px )");
                builder.CloseElement();
            }

            if (layer.Orientation.HasValue)
            {
                builder.OpenElement(353, "p");
                builder.AddAttribute(354, "class", "truncate");
                builder.AddContent(355, $"{localizer["SkyPA"]}: {layer.Orientation.Value:F1}°");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderLayerSubjects(RenderTreeBuilder builder, AstroBinImageDto layer)
        {
            if (layer.Subjects == null || !layer.Subjects.Any())
                return;

            // Shows at most three subject chips and a count of the rest; e.g. five subjects give
            // three chips and "+2 more".
            var shownSubjects = layer.Subjects.Take(3).ToList();
            var hiddenCount = layer.Subjects.Count - shownSubjects.Count;

            builder.OpenElement(360, "div");
            builder.AddAttribute(361, "class", "mt-2");
            builder.OpenElement(362, "div");
            builder.AddAttribute(363, "class", "flex flex-wrap gap-1");

            foreach (var subject in shownSubjects)
            {
                builder.OpenElement(364, "span");
                builder.AddAttribute(365, "class", "inline-block px-2 py-1 text-xs bg-gray-100 dark:bg-gray-700 text-gray-700 dark:text-gray-300 rounded");
                builder.AddContent(366, subject);
                builder.CloseElement();
            }

            if (hiddenCount > 0)
            {
                builder.OpenElement(367, "span");
                builder.AddAttribute(368, "class", "inline-block px-2 py-1 text-xs bg-gray-100 dark:bg-gray-700 text-gray-500 dark:text-gray-400 rounded");
                builder.AddContent(369, $"+{hiddenCount} {localizer["more"]}");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderLayerTags(RenderTreeBuilder builder, AstroBinImageDto layer)
        {
            if (layer.UserTags == null || !layer.UserTags.Any())
                return;

            builder.OpenElement(370, "div");
            builder.AddAttribute(371, "class", "mt-2");
            builder.OpenElement(372, "div");
            builder.AddAttribute(373, "class", "flex flex-wrap gap-1");

            foreach (var tag in layer.UserTags)
            {
                builder.OpenElement(374, "span");
                builder.AddAttribute(375, "class", "inline-flex items-center px-2 py-1 text-xs bg-green-100 dark:bg-green-800 text-green-700 dark:text-green-200 rounded");
                builder.AddMarkupContent(376, "<i class=\"e-icons e-bookmark mr-1 text-[10px]\" aria-hidden=\"true\"></i>");
                builder.AddContent(377, tag);
                builder.OpenElement(378, "button");
                builder.AddAttribute(379, "class", "ml-1 text-green-600 dark:text-green-300 hover:text-red-500");
                // The remove button sits inside the clickable card body, so it stops propagation
                // to avoid also toggling the overlay; RemoveTag runs without being awaited and
                // catches its own errors.
                builder.AddAttribute(380, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { _ = RemoveTag(layer.Id, tag); }));
                StopClickPropagation(builder, 381);
                builder.AddContent(382, "×");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderLayerStatus(RenderTreeBuilder builder, AstroBinImageDto layer, bool isVisible)
        {
            builder.OpenElement(385, "div");
            builder.AddAttribute(386, "class", "mt-2");

            if (isVisible)
            {
                builder.OpenElement(387, "span");
                builder.AddAttribute(388, "class", "inline-block px-2 py-1 text-xs bg-blue-100 dark:bg-blue-800 text-blue-800 dark:text-blue-200 rounded");
                builder.AddContent(389, localizer["Active"].Value);
                builder.CloseElement();
            }
            else if (_loadedAstroBinLayerIds.Contains(layer.Id))
            {
                builder.OpenElement(390, "span");
                builder.AddAttribute(391, "class", "inline-block px-2 py-1 text-xs bg-blue-100 dark:bg-blue-800 text-blue-800 dark:text-blue-200 rounded");
                builder.AddContent(392, localizer["Loaded"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderTagInput(RenderTreeBuilder builder, AstroBinImageDto layer)
        {
            builder.OpenElement(400, "div");
            builder.AddAttribute(401, "class", "mt-2 pt-2 border-t border-gray-200 dark:border-gray-600");
            StopClickPropagation(builder, 402);
            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "flex gap-2");

            builder.OpenComponent<SfTextBox>(405);
            builder.AddComponentParameter(406, "CssClass", "flex-1 !text-xs");
            builder.AddComponentParameter(407, "Placeholder", localizer["EnterTag"].Value);
            // Enter submits the tag; AddTag runs without being awaited and reports failures
            // itself.
            builder.AddComponentParameter(408, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter")
                {
                    _ = AddTag(layer.Id);
                }
            }));
            // Requires the _tagInputs entry created by ShowTagInput; AddTag and CancelTagInput
            // remove the entry and hide the editor together, so the editor is never drawn without
            // its entry.
            builder.AddComponentParameter(409, "Value", _tagInputs[layer.Id]);
            builder.AddComponentParameter(410, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _tagInputs[layer.Id] = value));
            builder.AddComponentParameter(411, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _tagInputs[layer.Id]));
            builder.CloseComponent();

            RenderIconButton(builder, "e-small !px-2 !py-1", "e-icons e-check",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTag(layer.Id)), "add tag");
            RenderIconButton(builder, "e-small e-outline !px-2 !py-1", "e-icons e-close",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => CancelTagInput(layer.Id)), localizer["Cancel"].Value);

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderLayerActions(RenderTreeBuilder builder, AstroBinImageDto layer, bool isVisible)
        {
            builder.OpenElement(420, "div");
            builder.AddAttribute(421, "class", "flex justify-between mt-2 pt-2 border-t border-gray-200 dark:border-gray-600");
            // Action buttons stop propagation so they do not reach the outer menu-closing handler.
            StopClickPropagation(builder, 422);

            builder.OpenElement(423, "div");
            builder.AddAttribute(424, "class", "flex space-x-1");
            RenderIconButton(builder, "e-small e-outline !px-2 !py-1", "e-icons e-bookmark",
                EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => ShowTagInput(layer.Id)), "add tag");
            builder.CloseElement();

            builder.OpenElement(425, "div");
            builder.AddAttribute(426, "class", "flex space-x-1");

            // Alignment needs the image's orientation and is offered only while the overlay is
            // shown.
            if (isVisible && layer.Orientation.HasValue)
            {
                RenderIconButton(builder, "e-small e-outline !px-2 !py-1", "e-icons e-refresh",
                    EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { _ = AlignFOVsToImage(layer); }), "Align Equipment FOV to this image");
            }

            RenderIconButton(builder, "e-small e-outline !px-2 !py-1", "e-icons e-open-link",
                EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { _ = ViewOnAstroBin(layer.Id); }), "View on AstroBin");
            RenderIconButton(builder, "e-small e-danger !px-2 !py-1", "e-icons e-trash",
                EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { _ = DeleteAstroBinLayer(layer); }), "Delete from cache");

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderDSOSelectionDialog(RenderTreeBuilder builder)
        {
            // Dialog over _selectionDsos allowing up to three picks; single and multiple picks
            // both end in SelectDSOForAstroBin for each chosen DSO.
            builder.OpenComponent<DSOSelectionDialog>(600);
            builder.AddComponentParameter(601, "IsVisible", _showDSOSelectionDialog);
            builder.AddComponentParameter(602, "Title", localizer["SelectDSO"].Value);
            builder.AddComponentParameter(603, "Subtitle", localizer["AstroBinChooseDSOHint"].Value);
            builder.AddComponentParameter(604, "EmptyMessage", localizer["NoDSOSearchResults"].Value);
            builder.AddComponentParameter(605, "DSOResults", _selectionDsos);
            builder.AddComponentParameter(606, "ShowImages", true);
            builder.AddComponentParameter(607, "AllowMultiSelection", true);
            builder.AddComponentParameter(608, "MaxSelections", 3);
            builder.AddComponentParameter(609, "OnClose", EventCallback.Factory.Create(this, CloseNearbyDSODialog));
            builder.AddComponentParameter(610, "OnSingleSelection", EventCallback.Factory.Create<DeepSkyObjectSearchResultDto>(this, OnSingleDSOSelected));
            builder.AddComponentParameter(611, "OnMultiSelection", EventCallback.Factory.Create<List<DeepSkyObjectSearchResultDto>>(this, OnMultipleDSOsSelected));
            builder.CloseComponent();
        }

        #endregion

        #region Image Quality Setting

        /// <summary>
        /// Reads the quality flag with a default of true; on failure the field keeps its initial
        /// value of true.
        /// </summary>
        private async Task LoadImageQualityPreference()
        {
            try
            {
                _useFullQuality = await UserPreferenceService.GetPreferenceAsync<bool>(AstroBinQualityKey, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading AstroBin quality preference: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes the current flag; errors are only logged, so the in-memory value can differ from
        /// the stored one until the next successful save.
        /// </summary>
        private async Task SaveImageQualityPreference()
        {
            try
            {
                await UserPreferenceService.SetPreferenceAsync(AstroBinQualityKey, _useFullQuality);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving AstroBin quality preference: {ex.Message}");
            }
        }

        #endregion

        #region DSO Selection Mode

        /// <summary>
        /// Same pattern as the quality preference: default true, and a failed read leaves auto mode
        /// on.
        /// </summary>
        private async Task LoadDSOSelectionModePreference()
        {
            try
            {
                _useAutoMode = await UserPreferenceService.GetPreferenceAsync<bool>(DSOSelectionModeKey, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading DSO selection mode preference: {ex.Message}");
            }
        }

        private async Task SaveDSOSelectionModePreference()
        {
            try
            {
                await UserPreferenceService.SetPreferenceAsync(DSOSelectionModeKey, _useAutoMode);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving DSO selection mode preference: {ex.Message}");
            }
        }

        /// <summary>
        /// Ignores the event args and saves whatever value _useFullQuality already holds.
        /// </summary>
        private async Task OnQualityChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            await SaveImageQualityPreference();
            StateHasChanged();
        }

        private async Task OnAutoModeChanged(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            await SaveDSOSelectionModePreference();
            StateHasChanged();
        }

        private void ToggleAdvancedSearch()
        {
            _showAdvancedSearch = !_showAdvancedSearch;
        }

        private void ToggleAstroBinSettingsMenu()
        {
            _showAstroBinSettingsMenu = !_showAstroBinSettingsMenu;
        }

        private void CloseAstroBinMenus()
        {
            _showAstroBinSettingsMenu = false;
        }

        /// <summary>
        /// Flips and persists the flag, then closes the menu, since clicks inside the menu never
        /// reach the outer close handler. Overlays already loaded keep the quality they were
        /// created with.
        /// </summary>
        private async Task ToggleAstroBinQualityAsync()
        {
            _useFullQuality = !_useFullQuality;
            await SaveImageQualityPreference();
            _showAstroBinSettingsMenu = false;
            StateHasChanged();
        }

        /// <summary>
        /// The new mode is read the next time LoadAstroBinForClosestDSO runs.
        /// </summary>
        private async Task ToggleAstroBinModeAsync()
        {
            _useAutoMode = !_useAutoMode;
            await SaveDSOSelectionModePreference();
            _showAstroBinSettingsMenu = false;
            StateHasChanged();
        }

        /// <summary>
        /// Placeholder text for the two search types.
        /// </summary>
        private string GetAstroBinManualSearchPlaceholder()
            => _searchBySubject
                ? "DSO Name"
                : "AstroBin URL or Image Id";

        private string GetAstroBinSelectionModeHint()
            => "Loads images for the closest, popular DSO automatically.";

        #endregion

        #region AstroBin Layers

        /// <summary>
        /// Fetches the image named by _astroBinImageId and keeps it only if it is plate-solved and
        /// has RA and Dec; otherwise it sets an error message. The early returns inside try still
        /// pass through finally, so the loading flag is always reset. In the unsolved and
        /// no-coordinates cases the fetched object stays in _astroBinImageData, but
        /// AddAstroBinOverlay repeats the same checks.
        /// </summary>
        private async Task LoadAstroBinImage()
        {
            if (string.IsNullOrWhiteSpace(_astroBinImageId))
                return;

            _isLoadingAstroBinImage = true;
            _astroBinErrorMessage = string.Empty;
            _astroBinImageData = null;
            // Renders before the await so the loading state shows while the request runs.
            StateHasChanged();

            try
            {
                _astroBinImageData = await AstroBinApiService.GetImageByIdAsync(_astroBinImageId);

                if (_astroBinImageData == null)
                {
                    _astroBinErrorMessage = $"AstroBin image with ID '{_astroBinImageId}' not found";
                    return;
                }

                if (!_astroBinImageData.IsSolved)
                {
                    _astroBinErrorMessage = "This image is not plate-solved and cannot be used as an overlay";
                    return;
                }

                if (!_astroBinImageData.RightAscension.HasValue || !_astroBinImageData.Declination.HasValue)
                {
                    _astroBinErrorMessage = "This image does not have valid coordinates";
                    return;
                }
            }
            catch (Exception ex)
            {
                _astroBinErrorMessage = $"Error loading AstroBin image: {ex.Message}";
            }
            finally
            {
                _isLoadingAstroBinImage = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Adds the image held in _astroBinImageData to the cached list without drawing it.
        /// CreateAstroBinOverlayData throws when the factory returns null, so an image that cannot
        /// become overlay data lands in the catch and is never added.
        /// </summary>
        private async Task AddAstroBinOverlay()
        {
            if (_astroBinImageData == null || !_astroBinImageData.IsSolved || !_astroBinImageData.RightAscension.HasValue || !_astroBinImageData.Declination.HasValue)
                return;

            try
            {
                // Ensure overlay data can be created
                CreateAstroBinOverlayData(_astroBinImageData);

                // Add to available layers for reload functionality
                if (!_availableAstroBinLayers.Any(l => l.Id == _astroBinImageData.Id))
                {
                    _availableAstroBinLayers.Add(_astroBinImageData);
                    await SaveAstroBinLayers();
                }

                // Clear the input
                _astroBinImageId = string.Empty;
                _astroBinImageData = null;
                _astroBinErrorMessage = string.Empty;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                _astroBinErrorMessage = $"Error adding overlay: {ex.Message}";
                StateHasChanged();
            }
        }

        /// <summary>
        /// Toggle entry for a card click. For a layer not yet loaded, it builds overlay data, adds
        /// the overlay and marks the layer loaded and visible. For a loaded layer, the JS toggle
        /// returns the new visibility, which is written into the visible set. Any exception is
        /// logged and leaves both sets as they were before the failing step.
        /// </summary>
        private async Task SelectAstroBinLayer(AstroBinImageDto layer)
        {
            try
            {
                if (OperatingSystem.IsBrowser())
                {
                    // In the browser the layer may be swapped for a refreshed copy carrying inline
                    // image data; later steps use that copy.
                    layer = await EnsureBrowserReadyAstroBinLayerAsync(layer);
                }

                // Check if layer is already loaded
                if (_loadedAstroBinLayerIds.Contains(layer.Id))
                {
                    // Toggle visibility for already loaded layer
                    if (await JSRuntime.InvokeAsync<bool>("toggleAstroBinImageOverlay", $"astrobin_{layer.Id}"))
                    {
                        _visibleAstroBinLayerIds.Add(layer.Id);
                        Console.WriteLine($"Showed AstroBin layer: {layer.Title}");
                    }
                    else
                    {
                        _visibleAstroBinLayerIds.Remove(layer.Id);
                        Console.WriteLine($"Hidden AstroBin layer: {layer.Title}");
                    }
                }
                else
                {
                    // Can throw when the factory returns null; the catch below then leaves the
                    // layer out of both sets.
                    var overlayData = CreateAstroBinOverlayData(layer);
                    await JSRuntime.InvokeVoidAsync("addAstroBinImageOverlay", overlayData);
                    _loadedAstroBinLayerIds.Add(layer.Id);
                    _visibleAstroBinLayerIds.Add(layer.Id);

                    _isAstroBinLayerVisible = true;
                    Console.WriteLine($"Loaded and showed AstroBin layer: {layer.Title}");
                }

                // Update overall visibility state - true if at least one layer is visible
                _isAstroBinLayerVisible = _visibleAstroBinLayerIds.Any();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error toggling AstroBin layer: {ex.Message}");
            }
        }

        /// <summary>
        /// Makes sure a layer carries an inline image before it is drawn in the browser. A layer
        /// that already has base64 data and a content type is returned unchanged. Otherwise the
        /// layer is refetched by its lookup key, keeping the local tags, and if that copy still has
        /// no inline data the image bytes are fetched separately and base64-encoded into it. The
        /// result replaces the matching list entry, but persistence strips these cached fields, so
        /// after a reload each layer passes through here again.
        /// </summary>
        private async Task<AstroBinImageDto> EnsureBrowserReadyAstroBinLayerAsync(AstroBinImageDto layer)
        {
            if (!OperatingSystem.IsBrowser())
            {
                return layer;
            }

            // Key used for both the refetch and the image-bytes call, derived from the layer by
            // the overlay data factory.
            var lookupKey = Blazor.UI.RCL.Services.AstroBinOverlayDataFactory.GetAstroBinLookupKey(layer);
            var workingLayer = layer;
            var hasInlineImage = !string.IsNullOrWhiteSpace(workingLayer.CachedImageDataBase64) &&
                                 !string.IsNullOrWhiteSpace(workingLayer.CachedImageContentType);

            Console.WriteLine($"[AstroBinDebug] EnsureBrowserReady start layerId={layer.Id} hash={layer.Hash} lookup={lookupKey} hasInline={hasInlineImage} contentType={layer.CachedImageContentType}");

            if (hasInlineImage)
            {
                return workingLayer;
            }

            try
            {
                var refreshedLayer = await AstroBinApiService.GetImageByIdAsync(lookupKey);
                if (refreshedLayer != null)
                {
                    Console.WriteLine($"[AstroBinDebug] Refreshed layer lookup={lookupKey} resultId={refreshedLayer.Id} hash={refreshedLayer.Hash} hasInline={!string.IsNullOrWhiteSpace(refreshedLayer.CachedImageDataBase64)} contentType={refreshedLayer.CachedImageContentType}");
                    // The refreshed object replaces the stored one, so the user's tags are copied
                    // over into a new list; without this, tags added in this component would
                    // vanish from the layer.
                    refreshedLayer.UserTags = layer.UserTags?.ToList() ?? new List<string>();
                    workingLayer = refreshedLayer;
                }
                else
                {
                    Console.WriteLine($"[AstroBinDebug] Refresh returned null lookup={lookupKey}");
                }

                hasInlineImage = !string.IsNullOrWhiteSpace(workingLayer.CachedImageDataBase64) &&
                                 !string.IsNullOrWhiteSpace(workingLayer.CachedImageContentType);

                if (!hasInlineImage)
                {
                    var browserSafeImage = await AstroBinApiService.GetBrowserSafeImageAsync(lookupKey);
                    if (browserSafeImage != null)
                    {
                        workingLayer.CachedImageDataBase64 = Convert.ToBase64String(browserSafeImage.Value.Content);
                        workingLayer.CachedImageContentType = browserSafeImage.Value.ContentType;
                        // Maps the content type to a short format name by substring: "image/png"
                        // gives "png", "image/tiff" gives "tif", "image/jpeg" gives "jpg", and
                        // anything else, or a missing type, gives null.
                        workingLayer.CachedImageFormat = browserSafeImage.Value.ContentType?.ToLowerInvariant() switch
                        {
                            var ct when !string.IsNullOrWhiteSpace(ct) && ct.Contains("png") => "png",
                            var ct when !string.IsNullOrWhiteSpace(ct) && (ct.Contains("tif") || ct.Contains("tiff")) => "tif",
                            var ct when !string.IsNullOrWhiteSpace(ct) && (ct.Contains("jpeg") || ct.Contains("jpg")) => "jpg",
                            _ => null
                        };
                        Console.WriteLine($"[AstroBinDebug] Browser-safe image fetched lookup={lookupKey} bytes={browserSafeImage.Value.Content.Length} contentType={browserSafeImage.Value.ContentType}");
                        hasInlineImage = true;
                    }
                    else
                    {
                        Console.WriteLine($"[AstroBinDebug] Browser-safe image fetch returned null lookup={lookupKey}");
                    }
                }

                // Matched by the original layer's Id, so the refreshed copy replaces the entry the
                // card was built from; a layer not in the list is returned without being stored.
                var existingIndex = _availableAstroBinLayers.FindIndex(l => l.Id == layer.Id);
                if (existingIndex >= 0)
                {
                    _availableAstroBinLayers[existingIndex] = workingLayer;
                }

                Console.WriteLine($"[AstroBinDebug] EnsureBrowserReady final layerId={workingLayer.Id} hash={workingLayer.Hash} lookup={lookupKey} hasInline={!string.IsNullOrWhiteSpace(workingLayer.CachedImageDataBase64)} contentType={workingLayer.CachedImageContentType} format={workingLayer.CachedImageFormat}");
                return workingLayer;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error refreshing AstroBin layer {layer.Id} for browser-safe rendering: {ex.Message}");
                // On failure the caller still gets a layer, possibly refreshed but without inline
                // data, and goes on to create the overlay from it.
                return workingLayer;
            }
        }

        /// <summary>
        /// Builds the object passed to addAstroBinImageOverlay from the image, the current quality
        /// flag and opacity; a null result from the factory becomes an exception, so callers never
        /// pass null to JavaScript.
        /// </summary>
        private object CreateAstroBinOverlayData(AstroBinImageDto imageData)
        {
            return Blazor.UI.RCL.Services.AstroBinOverlayDataFactory.CreateOverlayData(
                imageData,
                NavigationManager,
                _useFullQuality,
                _astroBinOpacity) ?? throw new InvalidOperationException($"Unable to create AstroBin overlay data for image {imageData.Id}.");
        }

        /// <summary>
        /// Removes the overlay first if it is loaded, then drops the layer from the cached list and
        /// persists the shortened list.
        /// </summary>
        private async Task DeleteAstroBinLayer(AstroBinImageDto layer)
        {
            try
            {
                // Remove from loaded layers if it's loaded
                if (_loadedAstroBinLayerIds.Contains(layer.Id))
                {
                    await JSRuntime.InvokeVoidAsync("removeAstroBinImageOverlay", $"astrobin_{layer.Id}");
                    _loadedAstroBinLayerIds.Remove(layer.Id);
                    _visibleAstroBinLayerIds.Remove(layer.Id);
                    _isAstroBinLayerVisible = _visibleAstroBinLayerIds.Any();
                }

                // Remove from available layers
                _availableAstroBinLayers.RemoveAll(l => l.Id == layer.Id);
                await SaveAstroBinLayers();

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error deleting AstroBin layer: {ex.Message}");
            }
        }

        private async Task ViewOnAstroBin(int imageId)
        {
            try
            {
                // Builds the public AstroBin page link from the numeric image id and opens it
                // through the URL launcher.
                var url = $"https://app.astrobin.com/?i={imageId}";
                await UrlLauncherService.OpenUrlAsync(url);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error opening AstroBin URL: {ex.Message}");
            }
        }

        /// <summary>
        /// Searches AstroBin for the best image of a DSO and adds it to available layers
        /// </summary>
        /// <param name="dsoIdentifier">DSO identifier (e.g., "M 31")</param>
        private async Task SearchAndAddAstroBinImageForDSO(string dsoIdentifier)
        {
            try
            {
                Console.WriteLine($"Searching for AstroBin images for DSO: {dsoIdentifier}");

                // Try to get equipment FOV from the selected equipment
                double? equipmentWidth = null;
                double? equipmentHeight = null;

                // Try to get equipment FOV from session data if equipment is selected
                if (!string.IsNullOrEmpty(_selectedEquipmentId))
                {
                    // Looks up the equipment by string Id; if the saved id no longer matches any
                    // equipment the search runs without FOV limits.
                    var equipment = SessionData.Equipments?.FirstOrDefault(e =>
                        e.Id.ToString() == _selectedEquipmentId);
                    if (equipment != null)
                    {
                        var fovResult = equipment.CalculateEquipmentFOV();
                        equipmentWidth = fovResult.Width / 60; // Convert to degrees
                        equipmentHeight = fovResult.Height / 60; // Convert to degrees
                    }
                }

                // Get multiple images from AstroBin (limited by DefaultImageCount constant)
                var bestImages = await AstroBinApiService.GetBestImagesForSubjectAsync(
                    subject: dsoIdentifier,
                    count: DefaultImageCount,
                    fovWidthDegrees: equipmentWidth,
                    fovHeightDegrees: equipmentHeight);

                if (!bestImages.Any())
                {
                    Console.WriteLine($"No suitable AstroBin images found for DSO: {dsoIdentifier}");
                    return;
                }

                // Add all large images to available layers (avoid duplicates)
                var newImagesAdded = 0;
                AstroBinImageDto firstNewImage = null;

                foreach (var image in bestImages)
                {
                    if (!_availableAstroBinLayers.Any(l => l.Id == image.Id))
                    {
                        _availableAstroBinLayers.Add(image);
                        newImagesAdded++;

                        // Track the first new image to activate
                        if (firstNewImage == null)
                        {
                            firstNewImage = image;
                        }
                    }
                }

                if (newImagesAdded > 0)
                {
                    await SaveAstroBinLayers();
                    Console.WriteLine($"Successfully added {newImagesAdded} new AstroBin images for DSO: {dsoIdentifier}");
                }

                // Activate the first new image (or first available image if none were new)
                var imageToActivate = firstNewImage ?? bestImages.First();
                await SelectAstroBinLayer(imageToActivate);

                Console.WriteLine($"Activated AstroBin image '{imageToActivate.Title}' for DSO: {dsoIdentifier}");

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error searching and adding AstroBin image for DSO {dsoIdentifier}: {ex.Message}");
            }
        }

        /// <summary>
        /// Load saved AstroBin layers from Settings
        /// </summary>
        private async Task LoadSavedAstroBinLayers()
        {
            // Replaces the list wholesale with the saved one; a null result, which means nothing
            // was stored, leaves the empty list in place.
            try
            {
                var savedLayers = await UserPreferenceService.GetPreferenceAsync<List<AstroBinImageDto>>(AstroBinLayersKey);
                if (savedLayers != null)
                {
                    _availableAstroBinLayers = savedLayers;
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading saved AstroBin layers: {ex.Message}");
            }
        }

        /// <summary>
        /// Save current AstroBin layers to Settings
        /// </summary>
        private async Task SaveAstroBinLayers()
        {
            // Saves copies stripped of cached image data, so the in-memory layers keep their
            // inline images while the stored list stays small.
            try
            {
                var persistableLayers = _availableAstroBinLayers
                    .Select(CreatePersistableAstroBinLayer)
                    .ToList();

                await UserPreferenceService.SetPreferenceAsync(AstroBinLayersKey, persistableLayers);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving AstroBin layers: {ex.Message}");
            }
        }

        /// <summary>
        /// A JSON round trip gives a deep copy, so clearing the cached fields here leaves the
        /// in-memory layer untouched; only members the serializer writes survive into the copy.
        /// </summary>
        private static AstroBinImageDto CreatePersistableAstroBinLayer(AstroBinImageDto layer)
        {
            var persistableLayer = JsonSerializer.Deserialize<AstroBinImageDto>(
                JsonSerializer.Serialize(layer)) ?? new AstroBinImageDto();

            persistableLayer.CachedImageDataBase64 = null;
            persistableLayer.CachedImageContentType = null;
            persistableLayer.CachedImageFormat = null;

            return persistableLayer;
        }

        /// <summary>
        /// Loads AstroBin images for the closest deep sky object
        /// </summary>
        private async Task LoadAstroBinForClosestDSO()
        {
            // Reads the view centre through interop, then either loads images for the single
            // closest popular DSO (auto mode) or lists nearby DSOs in the selection dialog (manual
            // mode). Early returns inside try still reach finally, which clears the loading state
            // and disposes the token source.
            try
            {
                _isLoadingAstroBin = true;
                _astroBinLoadingStatus = localizer["Loading"];
                _astroBinCancellationTokenSource = new CancellationTokenSource();
                StateHasChanged();

                // Get current Aladin position
                var currentPosition = await JSRuntime.InvokeAsync<JsonElement>("getAladinPosition", AladinDivId);

                // The default JsonValueKind is Undefined, so this also catches a missing result,
                // not just a JSON null.
                if (currentPosition.ValueKind == JsonValueKind.Null || currentPosition.ValueKind == default)
                {
                    _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["SkyAtlasError1"], localizer["Error"]);
                    return;
                }

                // The interop result is read as an array whose first element is RA and second is
                // Dec, both in degrees as used by the nearby search.
                var currentRa = currentPosition.EnumerateArray().ElementAt(0).GetDouble();
                var currentDec = currentPosition.EnumerateArray().ElementAt(1).GetDouble();

                _astroBinLoadingStatus = $"{localizer["SearchingForDSONear"]} RA: {currentRa:F2}°, Dec: {currentDec:F2}°";
                StateHasChanged();

                if (_useAutoMode)
                {
                    // Automatic mode: directly find closest DSO and load images
                    var dso = await AutoFindClosestDSOAsync(currentRa, currentDec);
                    if (dso == null)
                    {
                        _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Warning, localizer["NoDSOsFoundNearby"], localizer["NoResults"]);
                        return;
                    }

                    _astroBinLoadingStatus = $"{localizer["LoadingAstroBinImagesFor"]} {dso.Object.GetDisplayNameWithMatchingName()}...";
                    StateHasChanged();

                    await LoadAstroBinImagesForDSO(dso);
                }
                else
                {
                    // Manual mode: find DSOs and show selection dialog
                    _selectionDsos = await FindNearbyDSOsAsync(currentRa, currentDec);

                    if (!_selectionDsos.Any())
                    {
                        _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Warning, localizer["NoDSOsFoundNearby"], localizer["NoResults"]);
                        return;
                    }

                    // Localized message formatted with the number of DSOs found.
                    _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Info, localizer["FoundXNearbyDSOs", _selectionDsos.Count], localizer["SelectDSO"]);

                    _showDSOSelectionDialog = true;
                    StateHasChanged();
                }
            }
            catch (OperationCanceledException)
            {
                // Catches cancellation that escapes the helpers; the nearby search helpers catch
                // their own exceptions and return null or an empty list instead.
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Info, localizer["LoadingCancelled"], localizer["Cancelled"]);
            }
            catch (Exception ex)
            {
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["ErrorLoadingAstroBinImages"], localizer["Error"]);
                // Log the exception for debugging
                Console.Error.WriteLine($"Error in LoadAstroBinForClosestDSO: {ex}");
            }
            finally
            {
                // Runs on every exit path, so the cancel button and status panel disappear and the
                // next load creates a fresh token source.
                _isLoadingAstroBin = false;
                _astroBinLoadingStatus = "";
                _astroBinCancellationTokenSource?.Dispose();
                _astroBinCancellationTokenSource = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Cancels AstroBin loading operation
        /// </summary>
        private void CancelAstroBinLoading()
        {
            // Signals the current token if a load is running and drops the loading flag at once,
            // which hides the cancel button and status panel.
            _astroBinCancellationTokenSource?.Cancel();
            _isLoadingAstroBin = false;
            _astroBinLoadingStatus = localizer["LoadingCancelled"];
            StateHasChanged();
        }

        /// <summary>
        /// Shows DSO selection dialog so user can choose DSO to load AstroBin images for
        /// </summary>
        private void ShowDSOSearchResultsSelectionDialog()
        {
            // Uses the results of the last DSO search kept in session data, or an empty list so
            // the dialog shows its empty message.
            _selectionDsos = SessionData?.LastDSOSearchResponse?.Results ?? new List<DeepSkyObjectSearchResultDto>();
            _showDSOSelectionDialog = true;
            StateHasChanged();
        }

        /// <summary>
        /// Loads AstroBin images for the selected DSO from the selection dialog
        /// </summary>
        /// <param name="dsoIdentifier">Selected DSO identifier</param>
        private async Task LoadAstroBinForSelectedDSO(string dsoIdentifier)
        {
            _showDSOSelectionDialog = false;
            await LoadAstroBinForDSOIdentifier(dsoIdentifier);
        }

        /// <summary>
        /// Loads AstroBin images based on manual input (DSO name or AstroBin URL)
        /// </summary>
        private async Task LoadAstroBinForManualId()
        {
            if (string.IsNullOrWhiteSpace(_manualSearchId))
                return;

            var searchValue = _manualSearchId.Trim();

            // Determine search type based on radio button selection
            if (_searchBySubject)
            {
                // Search by DSO name using normal DSO search
                await LoadAstroBinForDSOIdentifier(searchValue);
            }
            else
            {
                // Search by AstroBin URL or ID
                await LoadAstroBinImageById(searchValue);
            }

            // Clear the input after search
            _manualSearchId = "";
        }

        /// <summary>
        /// Called when search type selection changes
        /// </summary>
        private void OnSearchTypeChanged()
        {
            // Clear input when search type changes
            _manualSearchId = "";
            StateHasChanged();
        }

        /// <summary>
        /// Filters AstroBin layers based on search text
        /// </summary>
        private IEnumerable<AstroBinImageDto> FilterAstroBinLayers()
        {
            if (string.IsNullOrWhiteSpace(_imageSearchText))
            {
                return _availableAstroBinLayers;
            }

            var searchTerm = _imageSearchText.ToLowerInvariant();
            return _availableAstroBinLayers.Where(layer =>
                (!string.IsNullOrEmpty(layer.Title) && layer.Title.ToLowerInvariant().Contains(searchTerm)) ||
                (!string.IsNullOrEmpty(layer.User) && layer.User.ToLowerInvariant().Contains(searchTerm)) ||
                (layer.Subjects != null && layer.Subjects.Any(s => s.ToLowerInvariant().Contains(searchTerm))) ||
                (!string.IsNullOrEmpty(layer.Description) && layer.Description.ToLowerInvariant().Contains(searchTerm)) ||
                (layer.UserTags != null && layer.UserTags.Any(t => t.ToLowerInvariant().Contains(searchTerm)))
            );
        }

        /// <summary>
        /// Toggles selection state of an AstroBin image
        /// </summary>
        private void ToggleImageSelection(int imageId, bool isSelected)
        {
            if (isSelected)
            {
                _selectedImageIds.Add(imageId);
            }
            else
            {
                _selectedImageIds.Remove(imageId);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Unloads selected images from display
        /// </summary>
        private async Task UnloadSelectedImages()
        {
            try
            {
                var selectedImages = _availableAstroBinLayers.Where(l => _selectedImageIds.Contains(l.Id)).ToList();
                foreach (var layer in selectedImages)
                {
                    if (_loadedAstroBinLayerIds.Contains(layer.Id))
                    {
                        await JSRuntime.InvokeVoidAsync("removeAstroBinImageOverlay", $"astrobin_{layer.Id}");
                        _loadedAstroBinLayerIds.Remove(layer.Id);
                        _visibleAstroBinLayerIds.Remove(layer.Id);
                    }
                }
                _selectedImageIds.Clear();
                _isAstroBinLayerVisible = _visibleAstroBinLayerIds.Any();
                StateHasChanged();
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Success, localizer["SelectedImagesUnloaded", selectedImages.Count], localizer["Success"]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error unloading selected images: {ex}");
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["ErrorUnloadingImages"], localizer["Error"]);
            }
        }

        /// <summary>
        /// Deletes selected images from cache
        /// </summary>
        private async Task DeleteSelectedImages()
        {
            // Same as unloading the selection but also removes each layer from the cached list,
            // then saves once after the loop.
            try
            {
                var selectedImages = _availableAstroBinLayers.Where(l => _selectedImageIds.Contains(l.Id)).ToList();
                foreach (var layer in selectedImages)
                {
                    if (_loadedAstroBinLayerIds.Contains(layer.Id))
                    {
                        await JSRuntime.InvokeVoidAsync("removeAstroBinImageOverlay", $"astrobin_{layer.Id}");
                        _loadedAstroBinLayerIds.Remove(layer.Id);
                        _visibleAstroBinLayerIds.Remove(layer.Id);
                    }
                    _availableAstroBinLayers.RemoveAll(l => l.Id == layer.Id);
                }
                _selectedImageIds.Clear();
                _isAstroBinLayerVisible = _visibleAstroBinLayerIds.Any();
                await SaveAstroBinLayers();
                StateHasChanged();
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Success, localizer["SelectedImagesDeleted", selectedImages.Count], localizer["Success"]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error deleting selected images: {ex}");
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["ErrorDeletingImages"], localizer["Error"]);
            }
        }

        /// <summary>
        /// Shows tag input for specific image
        /// </summary>
        private void ShowTagInput(int imageId)
        {
            // Creates an empty text entry only when none exists, so reopening the editor keeps
            // unsent text; the entry must exist before RenderTagInput indexes it.
            _showTagInput[imageId] = true;
            if (!_tagInputs.ContainsKey(imageId))
            {
                _tagInputs[imageId] = string.Empty;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Cancels tag input for specific image
        /// </summary>
        private void CancelTagInput(int imageId)
        {
            // Hides the editor and discards its text, so the next ShowTagInput starts empty.
            _showTagInput[imageId] = false;
            _tagInputs.Remove(imageId);
            StateHasChanged();
        }

        /// <summary>
        /// Adds user tag to an image
        /// </summary>
        private async Task AddTag(int imageId)
        {
            try
            {
                if (!_tagInputs.ContainsKey(imageId) || string.IsNullOrWhiteSpace(_tagInputs[imageId]))
                    return;

                var tag = _tagInputs[imageId].Trim();
                var image = _availableAstroBinLayers.FirstOrDefault(l => l.Id == imageId);

                if (image != null && !image.UserTags.Contains(tag))
                {
                    image.UserTags.Add(tag);
                    await SaveAstroBinLayers();
                    _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Success, localizer["TagAdded", tag], localizer["Success"]);
                }

                _showTagInput[imageId] = false;
                _tagInputs.Remove(imageId);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error adding tag: {ex}");
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["ErrorAddingTag"], localizer["Error"]);
            }
        }

        /// <summary>
        /// Removes user tag from an image
        /// </summary>
        private async Task RemoveTag(int imageId, string tag)
        {
            try
            {
                var image = _availableAstroBinLayers.FirstOrDefault(l => l.Id == imageId);
                if (image != null && image.UserTags.Contains(tag))
                {
                    image.UserTags.Remove(tag);
                    await SaveAstroBinLayers();
                    _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Success, localizer["TagRemoved", tag], localizer["Success"]);
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error removing tag: {ex}");
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["ErrorRemovingTag"], localizer["Error"]);
            }
        }

        /// <summary>
        /// Filters images by search text
        /// </summary>
        private void FilterImages(Syncfusion.Blazor.Inputs.InputEventArgs args)
        {
            // Handler for the image search box; stores the raw text so _filteredAstroBinLayers
            // applies it on the next render.
            _imageSearchText = args.Value;
            StateHasChanged();
        }

        /// <summary>
        /// Same as FilterImages but maps a null value to an empty string.
        /// </summary>
        private void OnImageSearchInput(Syncfusion.Blazor.Inputs.InputEventArgs args)
        {
            _imageSearchText = args.Value?.ToString() ?? string.Empty;
            StateHasChanged();
        }

        /// <summary>
        /// Unloads all images from display
        /// </summary>
        private async Task UnloadAllImages()
        {
            // Iterates a copy because the set is modified inside the loop; enumerating the live
            // HashSet while removing would throw. Selection and the cached list are left alone.
            try
            {
                foreach (var layerId in _loadedAstroBinLayerIds.ToList())
                {
                    await JSRuntime.InvokeVoidAsync("removeAstroBinImageOverlay", $"astrobin_{layerId}");
                    _visibleAstroBinLayerIds.Remove(layerId);
                    _loadedAstroBinLayerIds.Remove(layerId);
                }
                StateHasChanged();
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Success, localizer["AllImagesUnloaded"], localizer["Success"]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error unloading all images: {ex}");
                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Error, localizer["ErrorUnloadingImages"], localizer["Error"]);
            }
        }

        #endregion

        /// <summary>
        /// Aligns all FOV equipment overlays to match the rotation angle of the selected image
        /// </summary>
        /// <param name="image">The AstroBin image to align FOVs to</param>
        private async Task AlignFOVsToImage(AstroBinImageDto image)
        {
            try
            {
                if (!image.Orientation.HasValue)
                {
                    _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Warning, localizer["ImageHasNoOrientationData"], localizer["Warning"]);
                    return;
                }

                var imageRotation = image.Orientation.Value;

                // Apply the same alignment logic as the alignment button
                if (SessionData?.Equipments != null)
                {
                    foreach (var equipment in SessionData.Equipments)
                    {
                        if (equipment.Camera != null)
                        {
                            // Calculate rotation needed to align with image orientation
                            // The camera's Sky PA tells us where the camera sees "up"
                            // The image orientation tells us where "up" is in the image
                            // We need to rotate to make these align
                            double calculatedRotation = imageRotation - equipment.Camera.SkyPA;

                            // Check if we should rotate FOV 90 degrees for better matching
                            bool shouldRotateFOV = ShouldRotateFOVForBetterMatch(equipment, image);
                            if (shouldRotateFOV)
                            {
                                calculatedRotation += 90; // Rotate FOV 90 degrees clockwise
                            }

                            // Keeps the stored rotation within (−180, 180]; e.g. 170 − (−40) = 210
                            // becomes −150.
                            equipment.OverlayRotationDegrees = NormalizeAngle(calculatedRotation);
                        }
                    }
                }

                // Notify the main component about the rotation changes
                if (OnUpdateEquipmentOverlays.HasDelegate)
                {
                    // Raised only when a handler is attached; any exception, here or above, is
                    // swallowed by the catch below.
                    await OnUpdateEquipmentOverlays.InvokeAsync();
                }
            }
            catch (Exception)
            {
                // Silently handle errors to avoid breaking the UI
            }
        }

        /// <summary>
        /// Normalizes an angle to the range (-180, 180]
        /// </summary>
        /// <param name="angle">The angle to normalize</param>
        /// <returns>Normalized angle in degrees</returns>
        private double NormalizeAngle(double angle)
        {
            while (angle > 180) angle -= 360;
            while (angle <= -180) angle += 360;
            return angle;
        }

        /// <summary>
        /// Determines if the FOV should be rotated 90 degrees for better matching with the image
        /// by comparing the aspect ratios of the FOV and image
        /// </summary>
        /// <param name="equipment">The equipment with FOV calculations</param>
        /// <param name="image">The AstroBin image with dimensions</param>
        /// <returns>True if FOV should be rotated 90 degrees for better matching</returns>
        private bool ShouldRotateFOVForBetterMatch(Shared.Model.DTO.Settings.EquipmentDto equipment, AstroBinImageDto image)
        {
            if (equipment.Camera == null || !image.Width.HasValue || !image.Height.HasValue || !image.PixelScale.HasValue)
                return false;

            // Calculate image aspect ratio (width/height)
            double imageWidth = image.Width.Value * image.PixelScale.Value / 3600.0; // Convert arcsec to degrees
            double imageHeight = image.Height.Value * image.PixelScale.Value / 3600.0; // Convert arcsec to degrees

            // Calculate equipment FOV aspect ratio
            var fovCalculation = equipment.CalculateEquipmentFOV();
            double fovWidth = fovCalculation.Width / 60.0; // Convert arcmin to degrees
            double fovHeight = fovCalculation.Height / 60.0; // Convert arcmin to degrees

            // Check if image is landscape (width > height) and FOV is portrait (height > width)
            // or vice versa - if so, rotate FOV 90 degrees for better matching
            bool imageIsLandscape = imageWidth > imageHeight;
            bool fovIsLandscape = fovWidth > fovHeight;

            // Return true if aspect ratios don't match (need rotation for better matching)
            return imageIsLandscape != fovIsLandscape;
        }

        /// <summary>
        /// Loads a single AstroBin image by its ID
        /// </summary>
        /// <param name="imageId">The AstroBin image ID</param>
        private async Task LoadAstroBinImageById(string imageId)
        {
            if (_isLoadingAstroBin)
                return;

            _isLoadingAstroBin = true;
            _astroBinLoadingStatus = $"Loading AstroBin image {imageId}...";
            StateHasChanged();

            try
            {
                var image = await AstroBinApiService.GetImageByIdAsync(imageId);

                if (image != null)
                {
                    await AddAndActivateAstroBinImages(new List<AstroBinImageDto> { image }, $"Image ID: {imageId}");
                }
                else
                {
                    Console.WriteLine($"AstroBin image with ID {imageId} not found");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading AstroBin image {imageId}: {ex.Message}");
            }
            finally
            {
                _isLoadingAstroBin = false;
                _astroBinLoadingStatus = string.Empty;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Loads AstroBin images for a specified DSO identifier
        /// </summary>
        /// <param name="dsoIdentifier">The DSO identifier to search for</param>
        private async Task LoadAstroBinForDSOIdentifier(string dsoIdentifier)
        {
            try
            {
                _isLoadingAstroBin = true;
                _astroBinLoadingStatus = $"Loading AstroBin images for {dsoIdentifier}...";
                _astroBinCancellationTokenSource = new CancellationTokenSource();
                StateHasChanged();

                await SelectDSOAsync(dsoIdentifier);

                _astroBinLoadingStatus = $"Successfully loaded images for {dsoIdentifier}";

                // Give a moment to show success message
                await Task.Delay(1500);
            }
            catch (OperationCanceledException)
            {
                _astroBinLoadingStatus = "Loading cancelled";
            }
            catch (Exception ex)
            {
                _astroBinLoadingStatus = $"Error loading AstroBin images: {ex.Message}";
                Console.Error.WriteLine($"Error in LoadAstroBinForDSOIdentifier: {ex}");
            }
            finally
            {
                _isLoadingAstroBin = false;
                _astroBinLoadingStatus = "";
                _astroBinCancellationTokenSource?.Dispose();
                _astroBinCancellationTokenSource = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Automatically finds the closest DSO to the given coordinates, preferring popular DSOs
        /// </summary>
        /// <param name="currentRa">Current right ascension</param>
        /// <param name="currentDec">Current declination</param>
        /// <returns>The closest DSO, or null if none found</returns>
        private async Task<DeepSkyObjectSearchResultDto> AutoFindClosestDSOAsync(double currentRa, double currentDec)
        {
            try
            {
                var nearbyResults = await DeepSkyObjectSearchApiService.SearchNearbyAsync(
                    currentRa,
                    currentDec,
                    10.0, // 10 arcmin search radius for precise closest results
                    1, // Only need the closest result
                    true, // Include popular DSOs
                    Shared.Model.DTO.DSO.PopularityLevel.Popular, // Prefer popular DSOs only
                    _astroBinCancellationTokenSource?.Token ?? CancellationToken.None);

                return nearbyResults.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Log the exception for debugging
                Console.Error.WriteLine($"Error finding closest DSO near RA: {currentRa}°, Dec: {currentDec}°: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Finds nearby DSOs for the user to choose which ones to load AstroBin images for
        /// </summary>
        /// <param name="currentRa">Current right ascension</param>
        /// <param name="currentDec">Current declination</param>
        /// <returns>List of nearby DSOs for selection</returns>
        private async Task<List<DeepSkyObjectSearchResultDto>> FindNearbyDSOsAsync(double currentRa, double currentDec)
        {
            try
            {
                var nearbyResults = await DeepSkyObjectSearchApiService.SearchNearbyAsync(
                    currentRa,
                    currentDec,
                    5.0, // 5 arcmin search radius for close targets
                    30, // More results for manual selection
                    true, // Include popular DSOs
                    cancellationToken: _astroBinCancellationTokenSource?.Token ?? CancellationToken.None);

                return nearbyResults;
            }
            catch (Exception ex)
            {
                // Log the exception for debugging
                Console.Error.WriteLine($"Error finding nearby DSOs near RA: {currentRa}°, Dec: {currentDec}°: {ex.Message}");
                return [];
            }
        }

        /// <summary>
        /// Handles DSO selection from the selection dialog and loads AstroBin images
        /// </summary>
        /// <param name="dso">The selected DSO</param>
        private async Task SelectDSOForAstroBin(DeepSkyObjectSearchResultDto dso)
        {
            try
            {
                _showDSOSelectionDialog = false;
                StateHasChanged();

                await LoadAstroBinImagesForDSO(dso);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error selecting DSO for AstroBin: {ex.Message}");
            }
        }

        /// <summary>
        /// Closes the DSO selection dialog
        /// </summary>
        private void CloseNearbyDSODialog()
        {
            // Sets the dialog rows to null; both dialog openers assign a new list before showing
            // it again.
            _showDSOSelectionDialog = false;
            _selectionDsos = null;
            StateHasChanged();
        }

        /// <summary>
        /// Loads AstroBin images for a specific DSO
        /// </summary>
        /// <param name="dso">The DSO to load AstroBin images for</param>
        private async Task LoadAstroBinImagesForDSO(DeepSkyObjectSearchResultDto dso)
        {
            try
            {
                Console.WriteLine($"Searching for AstroBin images for DSO: {dso.Object.Identifier}");

                // Try to get equipment FOV from the selected equipment
                double? equipmentWidth = null;
                double? equipmentHeight = null;

                // Try to get equipment FOV from session data if equipment is selected
                if (!string.IsNullOrEmpty(_selectedEquipmentId))
                {
                    var equipment = SessionData.Equipments?.FirstOrDefault(e =>
                        e.Id.ToString() == _selectedEquipmentId);
                    if (equipment != null)
                    {
                        var fovResult = equipment.CalculateEquipmentFOV();
                        equipmentWidth = fovResult.Width / 60; // Convert to degrees
                        equipmentHeight = fovResult.Height / 60; // Convert to degrees
                    }
                }

                // Limited by DefaultImageCount constant; equipment FOV is passed when available
                var bestImages = await AstroBinApiService.GetBestImagesForSubjectAsync(
                    subject: dso.Object.Identifier,
                    count: DefaultImageCount,
                    fovWidthDegrees: equipmentWidth,
                    fovHeightDegrees: equipmentHeight);

                if (!bestImages.Any())
                {
                    Console.WriteLine($"No suitable AstroBin images found for DSO: {dso.Object.Identifier}");
                    _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Warning, localizer["NoAstroBinImageFoundFor0", dso.Object.Identifier], localizer["NoImageFound"]);
                    return;
                }

                _notificationEventService.ShowToast(Shared.Model.Common.EToastType.Success, localizer["AstroBinImageLoadedFor0", dso.Object.Identifier], localizer["Success"]);

                await AddAndActivateAstroBinImages(bestImages, dso.Object.Identifier);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading AstroBin images for DSO {dso.Object.Identifier}: {ex.Message}");
            }
        }

        /// <summary>
        /// Adds multiple AstroBin images to available layers and activates them
        /// </summary>
        /// <param name="images">The images to add</param>
        /// <param name="dsoIdentifier">The DSO identifier for logging</param>
        private async Task AddAndActivateAstroBinImages(List<AstroBinImageDto> images, string dsoIdentifier)
        {
            // Add all large images to available layers (avoid duplicates)
            var newImagesAdded = 0;
            AstroBinImageDto firstNewImage = null;

            foreach (var image in images)
            {
                if (!_availableAstroBinLayers.Any(l => l.Id == image.Id))
                {
                    _availableAstroBinLayers.Add(image);
                    newImagesAdded++;

                    // Track the first new image to activate
                    if (firstNewImage == null)
                    {
                        firstNewImage = image;
                    }
                }
            }

            if (newImagesAdded > 0)
            {
                await SaveAstroBinLayers();
                Console.WriteLine($"Successfully added {newImagesAdded} new AstroBin images for DSO: {dsoIdentifier}");
            }

            // Activate the first new image (or first available image if none were new)
            var imageToActivate = firstNewImage ?? images.First();
            await SelectAstroBinLayer(imageToActivate);

            Console.WriteLine($"Activated AstroBin image '{imageToActivate.Title}' for DSO: {dsoIdentifier}");

            StateHasChanged();
        }

        private async Task OnDSOSelected(DeepSkyObjectSearchResultDto selectedDso)
        {
            await LoadAstroBinForSelectedDSO(selectedDso.Object.Identifier);
        }

        private async Task OnSingleDSOSelected(DeepSkyObjectSearchResultDto selectedDso)
        {
            await SelectDSOForAstroBin(selectedDso);
        }

        /// <summary>
        /// Processes the chosen DSOs one after another, so each one's images are fetched, added and
        /// activated before the next starts.
        /// </summary>
        private async Task OnMultipleDSOsSelected(List<DeepSkyObjectSearchResultDto> selectedDsos)
        {
            // For multi-selection, process each DSO
            foreach (var dso in selectedDsos)
            {
                await SelectDSOForAstroBin(dso);
            }
        }

        /// <summary>
        /// Returns "N/A" when a dimension is missing or the calculation throws; otherwise it waits
        /// synchronously on the astronomy service and formats both sides to two decimals, e.g.
        /// "1.67° × 1.11°".
        /// </summary>
        private string GetFormattedFOV(AstroBinImageDto image)
        {
            try
            {
                if (!image.PixelScale.HasValue || !image.Width.HasValue || !image.Height.HasValue)
                {
                    return "N/A";
                }

                var fov = AstronomyService.CalculateFieldOfViewAsync(image.PixelScale.Value, image.Width.Value, image.Height.Value).Result;
                return $"{fov.width:F2}° × {fov.height:F2}°";
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error calculating FOV for image {image.Id}: {ex.Message}");
                return "N/A";
            }
        }
    }
}
