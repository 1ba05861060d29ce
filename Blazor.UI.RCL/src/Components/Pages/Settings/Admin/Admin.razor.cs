/*
 * Renders the admin dashboard as a hand-built render tree of Syncfusion cards and runs the long
 * admin jobs that some of those cards start. Most cards only navigate to other /admin pages. The
 * Data Import, Constellation Management and Deep Sky Object Images cards call API services and
 * show a status panel. Each job sets its busy flag and status text before its first await, so
 * Blazor's re-render after the click already disables the matching buttons, and clears the flag
 * when the job ends. Catalog and Simbad imports all run through ImportWithProgress, which turns
 * string progress reports into the status text and a 0–100 bar value and owns the
 * CancellationTokenSource that CancelImport signals.
 */
using System.Linq.Expressions;
using Blazor.Services.Api.Admin.Interfaces;
using Blazor.Services.Api.DSO.Interfaces;
using Blazor.Services.Api.Master.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Master;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.ProgressBar;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin
{
    /// <summary>
    /// The component is reachable at /admin and is marked for users in the Admin role only.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Route("/admin")]
    public class Admin : ApplicationComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private ILogger<Admin> Logger { get; set; }

        [Inject]
        private IDeepSkyObjectImageApiService ImageService { get; set; }

        [Inject]
        private ISimbadObjectTypeApiService SimbadObjectTypeService { get; set; }

        [Inject]
        private IConstellationApiService ConstellationService { get; set; }

        [Inject]
        private IDeepSkyObjectApiService DeepSkyObjectService { get; set; }

        [Inject]
        private IDeepSkyObjectCatalogImportApiService ImportService { get; set; }

        /// <summary>
        /// Only the License Management card uses this localizer; the other card titles and texts
        /// are literal strings.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        /// <summary>
        /// The busy flags decide which buttons are disabled and, with the status texts, which status panels render.
        /// </summary>
        private bool isImporting = false;
        /// <summary>
        /// Disables the constellation button and switches its caption to "Updating..." while
        /// UpdateAllConstellations awaits the service.
        /// </summary>
        private bool isUpdatingConstellations = false;
        /// <summary>
        /// While true, the Save button is disabled and the Cancel button and green progress panel
        /// render; the panel disappears as soon as SaveImagesForCatalog's finally clears it.
        /// </summary>
        private bool isSavingImages = false;
        /// <summary>
        /// importStatus is rendered while isImporting is true and, once set, after the import
        /// ends, so its final message stays visible.
        /// </summary>
        private string importStatus = "";
        /// <summary>
        /// Stays non-empty after an update ends, so the constellation status panel keeps showing
        /// the last outcome.
        /// </summary>
        private string constellationUpdateStatus = "";
        /// <summary>
        /// Rendered only inside the panel that depends on isSavingImages, so only values set while
        /// a save is running can be seen.
        /// </summary>
        private string imageSaveStatus = "Idle.";
        /// <summary>
        /// Bar value for the import panel, kept in 0–100 by the Math.Clamp in the progress callback
        /// and set to 100 when an import completes without error.
        /// </summary>
        private int importProgressValue = 0;
        private int constellationUpdateProgress = 0;
        private int imageSaveProgressValue = 0;
        /// <summary>
        /// Batch size sent to SaveCatalogImagesAsync, bound to the numeric box whose Min and Max
        /// are 1 and 100.
        /// </summary>
        private int imageBatchSize = 10;
        /// <summary>
        /// Outcome text of the last image save; the alert below the image card renders only while
        /// this is non-empty, and SaveImagesForCatalog clears it at the start of each run.
        /// </summary>
        private string lastImageSaveResult = string.Empty;
        /// <summary>
        /// Null until the first dropdown choice; ImportSelectedCatalog returns at once while it is
        /// null or empty.
        /// </summary>
        private string selectedCatalog = null;
        private string selectedImageCatalog = null;
        /// <summary>
        /// Source of the token handed to the current import. ImportWithProgress disposes it and
        /// sets it to null when the import ends, so a later CancelImport finds null and its ?. call
        /// does nothing.
        /// </summary>
        private CancellationTokenSource cts;

        // Available catalogs for selection
        private readonly List<string> availableCatalogs = new()
        {
            "Messier", "NGC", "IC", "UGC", "PGC", "LDN", "LBN", "SNR", 
            "Sharpless", "ACO", "PK", "PN", "Melotte", "Collinder", 
            "Barnard", "Caldwell"
        };

        // Catalog patterns for import
        private readonly Dictionary<string, string> catalogPatterns = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Messier"] = "M %",
            ["NGC"] = "NGC %",
            ["IC"] = "IC %",
            ["UGC"] = "UGC %",
            ["PGC"] = "PGC %",
            ["LDN"] = "LDN %",
            ["LBN"] = "LBN %",
            ["SNR"] = "SNR %",
            ["Sharpless"] = "SH %",
            ["ACO"] = "ACO %",
            ["PK"] = "PK %",
            ["PN"] = "PN %",
            ["Melotte"] = "%Melotte%",
            ["Collinder"] = "%Collinder%",
            ["Barnard"] = "Barnard %",
            ["Caldwell"] = "C %"
        };

        /// <summary>
        /// Builds the markup by hand instead of from a .razor template. Each OpenElement,
        /// OpenComponent and Add call takes a sequence number that is fixed for its place in the
        /// source. Blazor's diffing matches frames by these numbers between renders, so the
        /// conditional blocks (Cancel buttons, status panels, alert) keep their own numbers whether
        /// or not they render. Every Open must be matched by the Close for the same builder before
        /// the enclosing fragment returns.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer container for all cards; it is closed only after the last card, and the style
            // block that follows it targets this admin-container class.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "admin-container");

            // User overview
            builder.OpenComponent<SfCard>(2);
            // Card content is passed as RenderFragment lambdas; each lambda gets its own builder
            // (card, header, content, button) and must open and close its frames on that builder
            // only.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(4);
                card.AddComponentParameter(5, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(6, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">User Overview</div></div>");
                }));
                card.CloseComponent();
                // These whitespace-only markup frames carry over the line breaks of the card
                // markup and have no effect on layout.
                card.AddMarkupContent(7, "\r\n        ");
                card.OpenComponent<CardContent>(8);
                card.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(10, "<p style=\"margin-bottom: 15px;\">Browse AstroManager users, their last login, subscription status, and client counts.</p>\r\n            ");
                    content.OpenComponent<SfButton>(11);
                    content.AddComponentParameter(12, "CssClass", "e-primary");
                    content.AddComponentParameter(13, "IconCss", "e-icons e-people");
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after the handler runs, which is how the busy flags and status
                    // texts reach the page.
                    content.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToUsers));
                    content.AddComponentParameter(15, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(16, "\r\n                View Users\r\n            ");
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\r\n\r\n    ");

            // License management
            builder.OpenComponent<SfCard>(18);
            builder.AddComponentParameter(19, "style", "margin-top: 20px;");
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(21);
                card.AddComponentParameter(22, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenElement(23, "div");
                    header.AddAttribute(24, "class", "e-card-header-caption");
                    header.OpenElement(25, "div");
                    header.AddAttribute(26, "class", "e-card-header-title");
                    // The cast turns the LocalizedString into its Value; for a missing resource
                    // this is the key name itself, so the card then reads "LicenseManagement".
                    header.AddContent(27, (string)localizer["LicenseManagement"]);
                    header.CloseElement();
                    header.CloseElement();
                }));
                card.CloseComponent();
                card.AddMarkupContent(28, "\r\n        ");
                card.OpenComponent<CardContent>(29);
                card.AddComponentParameter(30, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(31, "<p style=\"margin-bottom: 15px;\">Manage telescope client licenses for all users.</p>\r\n            ");
                    content.OpenComponent<SfButton>(32);
                    content.AddComponentParameter(33, "CssClass", "e-primary");
                    content.AddComponentParameter(34, "IconCss", "e-icons e-key");
                    content.AddComponentParameter(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToLicenseManagement));
                    content.AddComponentParameter(36, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(37, (string)localizer["LicenseManagement"]);
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(38, "\r\n\r\n    ");

            // Diagnostics
            builder.OpenComponent<SfCard>(39);
            builder.AddComponentParameter(40, "style", "margin-top: 20px;");
            builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(42);
                card.AddComponentParameter(43, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(44, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">Diagnostics</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(45, "\r\n        ");
                card.OpenComponent<CardContent>(46);
                card.AddComponentParameter(47, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(48, "<p style=\"margin-bottom: 15px;\">Review system error logs and beta bug reports together, with one place to jump between both views.</p>\r\n            ");
                    content.OpenComponent<SfButton>(49);
                    content.AddComponentParameter(50, "CssClass", "e-warning");
                    content.AddComponentParameter(51, "IconCss", "e-icons e-error");
                    content.AddComponentParameter(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToDiagnostics));
                    content.AddComponentParameter(53, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(54, "\r\n                Open Diagnostics\r\n            ");
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(55, "\r\n\r\n    ");

            // Email configuration
            builder.OpenComponent<SfCard>(56);
            builder.AddComponentParameter(57, "style", "margin-top: 20px;");
            builder.AddComponentParameter(58, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(59);
                card.AddComponentParameter(60, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(61, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">Email Configuration</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(62, "\r\n        ");
                card.OpenComponent<CardContent>(63);
                card.AddComponentParameter(64, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(65, "<p style=\"margin-bottom: 15px;\">Configure SMTP settings for sending night reports and notifications via email.</p>\r\n            ");
                    content.OpenComponent<SfButton>(66);
                    content.AddComponentParameter(67, "CssClass", "e-primary");
                    content.AddComponentParameter(68, "IconCss", "e-icons e-send");
                    content.AddComponentParameter(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToEmailSettings));
                    content.AddComponentParameter(70, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(71, "\r\n                Configure Email\r\n            ");
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(72, "\r\n\r\n    ");

            // Data import
            builder.OpenComponent<SfCard>(73);
            builder.AddComponentParameter(74, "style", "margin-top: 20px;");
            builder.AddComponentParameter(75, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(76);
                card.AddComponentParameter(77, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(78, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">Data Import</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(79, "\r\n        ");
                card.OpenComponent<CardContent>(80);
                card.AddComponentParameter(81, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(82, "div");
                    content.AddAttribute(83, "class", "mb-3");
                    content.AddAttribute(84, "style", "display: flex; gap: 10px; margin-bottom: 20px;");

                    content.OpenComponent<SfButton>(85);
                    content.AddComponentParameter(86, "CssClass", "e-primary");
                    content.AddComponentParameter(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartImportAll));
                    // Both import buttons share the isImporting flag, so while any import runs
                    // neither the full catalog import nor the Simbad import can be started again.
                    content.AddComponentParameter(88, "IsDisabled", isImporting);
                    content.AddComponentParameter(89, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(90, "\r\n                    Import All Deep Sky Catalogs\r\n                ");
                    }));
                    content.CloseComponent();
                    content.AddMarkupContent(91, "\r\n\r\n                ");

                    content.OpenComponent<SfButton>(92);
                    content.AddComponentParameter(93, "CssClass", "e-info");
                    content.AddComponentParameter(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportAllSimbadObjectTypes));
                    content.AddComponentParameter(95, "IsDisabled", isImporting);
                    content.AddComponentParameter(96, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(97, "\r\n                    Import All Simbad Object Types\r\n                ");
                    }));
                    content.CloseComponent();

                    // The Cancel button exists only while an import runs and calls CancelImport,
                    // which signals the token ImportWithProgress passed to the import delegate.
                    if (isImporting)
                    {
                        content.OpenComponent<SfButton>(98);
                        content.AddComponentParameter(99, "CssClass", "e-warning");
                        content.AddComponentParameter(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelImport));
                        content.AddComponentParameter(101, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(102, "\r\n                        Cancel Import\r\n                    ");
                        }));
                        content.CloseComponent();
                    }
                    content.CloseElement();
                    content.AddMarkupContent(103, "\r\n\r\n            ");

                    content.OpenElement(104, "div");
                    content.AddAttribute(105, "class", "mb-3");
                    content.AddAttribute(106, "style", "display: flex; gap: 10px; align-items: center; margin-bottom: 20px;");
                    content.OpenElement(107, "div");
                    content.AddAttribute(108, "style", "width: 200px;");
                    // The dropdown and the Import Selected button are laid out as one row: the
                    // first div fixes the dropdown width at 200px and the button sits beside it.
                    content.OpenComponent<SfDropDownList<string, string>>(109);
                    content.AddComponentParameter(110, "Placeholder", "-- Select Catalog --");
                    content.AddComponentParameter(111, "DataSource", (IEnumerable<string>)availableCatalogs);
                    // Value, ValueChanged and ValueExpression together are the parameter triple
                    // that @bind-Value would produce; ValueChanged writes the choice back into
                    // selectedCatalog.
                    content.AddComponentParameter(112, "Value", selectedCatalog);
                    content.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, value => selectedCatalog = value));
                    content.AddComponentParameter(114, "ValueExpression", (Expression<Func<string>>)(() => selectedCatalog));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(115, "\r\n                ");

                    content.OpenComponent<SfButton>(116);
                    content.AddComponentParameter(117, "CssClass", "e-outline");
                    // This button has no IsDisabled; ImportSelectedCatalog itself ignores clicks
                    // while an import runs or while no catalog is chosen.
                    content.AddComponentParameter(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportSelectedCatalog));
                    content.AddComponentParameter(119, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(120, "\r\n                    Import Selected\r\n                ");
                    }));
                    content.CloseComponent();
                    content.CloseElement();

                    // The percentage shown comes from the last progress report containing a
                    // parsable number before "%" and is set to 100 on success; on cancel or error
                    // it keeps its last value.
                    if (isImporting || !string.IsNullOrEmpty(importStatus))
                    {
                        content.OpenElement(121, "div");
                        content.AddAttribute(122, "style", "background-color: #e7f1ff; padding: 15px; border-radius: 4px; margin-top: 15px;");
                        content.OpenElement(123, "p");
                        content.AddAttribute(124, "style", "margin-bottom: 10px;");
                        content.AddContent(125, "Status: ");
                        content.AddContent(126, importStatus);
                        content.CloseElement();
                        content.AddMarkupContent(127, "\r\n                    ");
                        content.OpenComponent<SfProgressBar>(128);
                        content.AddComponentParameter(129, "Type", ProgressType.Linear);
                        content.AddComponentParameter(130, "Height", "25");
                        // The counter is an int, so it is converted to double for the progress
                        // bar's Value parameter.
                        content.AddComponentParameter(131, "Value", (double)importProgressValue);
                        content.AddComponentParameter(132, "ShowProgressValue", true);
                        content.AddComponentParameter(133, "TrackColor", "#f1f1f1");
                        content.AddComponentParameter(134, "ProgressColor", "#007bff");
                        content.AddComponentParameter(135, "CornerRadius", CornerType.Round);
                        content.CloseComponent();
                        content.CloseElement();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(136, "\r\n\r\n    ");

            // DSO management
            builder.OpenComponent<SfCard>(137);
            builder.AddComponentParameter(138, "style", "margin-top: 20px;");
            builder.AddComponentParameter(139, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(140);
                card.AddComponentParameter(141, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(142, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">DSO Management</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(143, "\r\n        ");
                card.OpenComponent<CardContent>(144);
                card.AddComponentParameter(145, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(146, "<p class=\"text-gray-600 dark:text-gray-400 mb-3\">Search, add, and edit Deep Sky Objects in the database.</p>\r\n            ");
                    content.OpenComponent<SfButton>(147);
                    content.AddComponentParameter(148, "CssClass", "e-primary");
                    // The DSO and community-moderation cards navigate through inline lambdas; the
                    // other cards use the named Navigate methods at the end of the class.
                    content.AddComponentParameter(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/dso")));
                    content.AddComponentParameter(150, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(151, "<i class=\"e-icons e-edit mr-1\"></i> Manage DSOs\r\n            ");
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(152, "\r\n\r\n    ");

            // Community target moderation
            builder.OpenComponent<SfCard>(153);
            builder.AddComponentParameter(154, "style", "margin-top: 20px;");
            builder.AddComponentParameter(155, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(156);
                card.AddComponentParameter(157, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(158, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">Community Target Moderation</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(159, "\r\n        ");
                card.OpenComponent<CardContent>(160);
                card.AddComponentParameter(161, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(162, "<p style=\"margin-bottom: 15px;\">Review community comments, AstroBin links, and DSO-catalog curation suggestions.</p>\r\n            ");
                    content.OpenComponent<SfButton>(163);
                    content.AddComponentParameter(164, "CssClass", "e-primary");
                    content.AddComponentParameter(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/community-targets")));
                    content.AddComponentParameter(166, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(167, "\r\n                Open Community Moderation\r\n            ");
                    }));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(168, "\r\n\r\n    ");

            // Constellation management
            builder.OpenComponent<SfCard>(169);
            builder.AddComponentParameter(170, "style", "margin-top: 20px;");
            builder.AddComponentParameter(171, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(172);
                card.AddComponentParameter(173, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(174, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">Constellation Management</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(175, "\r\n        ");
                card.OpenComponent<CardContent>(176);
                card.AddComponentParameter(177, "ChildContent", (RenderFragment)(content =>
                {
                    // The constellation card has no dropdown or cancel button; one click runs the
                    // update over all objects and the button stays disabled until it returns.
                    content.OpenComponent<SfButton>(178);
                    content.AddComponentParameter(179, "CssClass", "e-primary");
                    content.AddComponentParameter(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateAllConstellations));
                    content.AddComponentParameter(181, "IsDisabled", isUpdatingConstellations);
                    content.AddComponentParameter(182, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(183, isUpdatingConstellations ? "Updating..." : "Update Constellations for All Objects");
                    }));
                    content.CloseComponent();

                    // The status panel stays visible after the update ends because
                    // constellationUpdateStatus is left set to the success or error text.
                    if (isUpdatingConstellations || !string.IsNullOrEmpty(constellationUpdateStatus))
                    {
                        content.OpenElement(184, "div");
                        content.AddAttribute(185, "style", "margin-top: 15px;");
                        content.OpenElement(186, "p");
                        content.AddContent(187, "Status: ");
                        content.AddContent(188, constellationUpdateStatus);
                        content.CloseElement();
                        content.AddMarkupContent(189, "\r\n                    ");
                        content.OpenComponent<SfProgressBar>(190);
                        content.AddComponentParameter(191, "Type", ProgressType.Linear);
                        content.AddComponentParameter(192, "Height", "25");
                        content.AddComponentParameter(193, "Value", (double)constellationUpdateProgress);
                        content.AddComponentParameter(194, "ShowProgressValue", true);
                        content.AddComponentParameter(195, "TrackColor", "#f1f1f1");
                        content.AddComponentParameter(196, "ProgressColor", "#007bff");
                        content.AddComponentParameter(197, "CornerRadius", CornerType.Round);
                        content.CloseComponent();
                        content.CloseElement();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(198, "\r\n\r\n    ");

            // Deep sky object images
            builder.OpenComponent<SfCard>(199);
            builder.AddComponentParameter(200, "style", "margin-top: 20px;");
            builder.AddComponentParameter(201, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(202);
                card.AddComponentParameter(203, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(204, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">Deep Sky Object Images</div></div>");
                }));
                card.CloseComponent();
                card.AddMarkupContent(205, "\r\n        ");
                card.OpenComponent<CardContent>(206);
                card.AddComponentParameter(207, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(208, "div");
                    content.AddAttribute(209, "class", "mb-3");
                    content.AddAttribute(210, "style", "display: flex; gap: 10px; align-items: center; margin-bottom: 20px;");

                    content.OpenElement(211, "div");
                    content.AddAttribute(212, "style", "width: 200px;");
                    content.OpenComponent<SfDropDownList<string, string>>(213);
                    content.AddComponentParameter(214, "Placeholder", "-- Select Catalog --");
                    content.AddComponentParameter(215, "DataSource", (IEnumerable<string>)availableCatalogs);
                    content.AddComponentParameter(216, "Value", selectedImageCatalog);
                    content.AddComponentParameter(217, "ValueChanged", EventCallback.Factory.Create<string>(this, value => selectedImageCatalog = value));
                    content.AddComponentParameter(218, "ValueExpression", (Expression<Func<string>>)(() => selectedImageCatalog));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(219, "\r\n                ");

                    content.OpenElement(220, "div");
                    content.AddAttribute(221, "style", "width: 120px;");
                    // The numeric box keeps imageBatchSize within 1–100 with step 1; the value is
                    // read only when Save is clicked.
                    content.OpenComponent<SfNumericTextBox<int>>(222);
                    content.AddComponentParameter(223, "Placeholder", "Batch Size");
                    content.AddComponentParameter(224, "Min", 1);
                    content.AddComponentParameter(225, "Max", 100);
                    content.AddComponentParameter(226, "Step", 1);
                    content.AddComponentParameter(227, "Value", imageBatchSize);
                    content.AddComponentParameter(228, "ValueChanged", EventCallback.Factory.Create<int>(this, value => imageBatchSize = value));
                    content.AddComponentParameter(229, "ValueExpression", (Expression<Func<int>>)(() => imageBatchSize));
                    content.CloseComponent();
                    content.CloseElement();
                    content.AddMarkupContent(230, "\r\n                ");

                    content.OpenComponent<SfButton>(231);
                    content.AddComponentParameter(232, "CssClass", "e-success");
                    content.AddComponentParameter(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveImagesForCatalog));
                    // Saving needs a chosen catalog; SaveImagesForCatalog repeats the check and
                    // writes a hint into lastImageSaveResult if it is ever called without one.
                    content.AddComponentParameter(234, "IsDisabled", isSavingImages || string.IsNullOrEmpty(selectedImageCatalog));
                    content.AddComponentParameter(235, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(236, isSavingImages ? "Saving Images..." : "Save Images");
                    }));
                    content.CloseComponent();

                    // This Cancel button calls CancelImageSaving, which only rewrites the status
                    // texts; the save call keeps running.
                    if (isSavingImages)
                    {
                        content.OpenComponent<SfButton>(237);
                        content.AddComponentParameter(238, "CssClass", "e-warning");
                        content.AddComponentParameter(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelImageSaving));
                        content.AddComponentParameter(240, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(241, "\r\n                        Cancel\r\n                    ");
                        }));
                        content.CloseComponent();
                    }
                    content.CloseElement();

                    // Unlike the import panel, this panel renders only while saving, so after the
                    // save ends the outcome is shown by the lastImageSaveResult alert below
                    // instead.
                    if (isSavingImages)
                    {
                        content.OpenElement(242, "div");
                        content.AddAttribute(243, "style", "background-color: #e8f5e8; padding: 15px; border-radius: 4px; margin-top: 15px;");
                        content.OpenElement(244, "p");
                        content.AddAttribute(245, "style", "margin-bottom: 10px;");
                        content.AddContent(246, "Status: ");
                        content.AddContent(247, imageSaveStatus);
                        content.CloseElement();
                        content.AddMarkupContent(248, "\r\n                    ");
                        content.OpenComponent<SfProgressBar>(249);
                        content.AddComponentParameter(250, "Type", ProgressType.Linear);
                        content.AddComponentParameter(251, "Height", "25");
                        content.AddComponentParameter(252, "Value", (double)imageSaveProgressValue);
                        content.AddComponentParameter(253, "ShowProgressValue", true);
                        content.AddComponentParameter(254, "TrackColor", "#f1f1f1");
                        content.AddComponentParameter(255, "ProgressColor", "#28a745");
                        content.AddComponentParameter(256, "CornerRadius", CornerType.Round);
                        content.CloseComponent();
                        content.CloseElement();
                    }

                    // Shown independently of isSavingImages, so the result of the last save, or
                    // the hint about selecting a catalog, remains after saving finishes.
                    if (!string.IsNullOrEmpty(lastImageSaveResult))
                    {
                        content.OpenElement(257, "div");
                        content.AddAttribute(258, "class", "alert alert-info");
                        content.AddAttribute(259, "style", "margin-top: 15px;");
                        content.AddContent(260, lastImageSaveResult);
                        content.CloseElement();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(261, "\r\n\r\n");
            // Page-local CSS for the container, card captions and progress bars, emitted as raw
            // markup after the container div.
            builder.AddMarkupContent(262, "<style>\r\n    .admin-container {\r\n        max-width: 800px;\r\n        margin: 0 auto;\r\n        padding: 20px;\r\n    }\r\n    \r\n    .e-card-header-caption {\r\n        padding: 1rem 1.25rem;\r\n    }\r\n    \r\n    .e-card-header-title {\r\n        font-size: 1.25rem;\r\n        font-weight: 500;\r\n    }\r\n    \r\n    .e-card-content {\r\n        padding: 1.25rem;\r\n    }\r\n    \r\n    .e-progressbar {\r\n        margin: 10px 0;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Starts the import of every configured catalog. The flag and status are set before
        /// ImportWithProgress awaits, so the automatic re-render after the click already shows the
        /// disabled buttons, the Cancel button and the status panel.
        /// </summary>
        private async Task StartImportAll()
        {
            isImporting = true;
            importStatus = "Starting import of all catalogs...";
            cts = new CancellationTokenSource();
            
            // ImportWithProgress supplies the progress sink and token; the service's own reports
            // drive the status text and, when they contain a percentage, the bar.
            await ImportWithProgress((progress, token) =>
                ImportService.ImportAllConfiguredCatalogsAsync(false, progress, token),
                "All catalogs imported successfully!");
        }
        
        /// <summary>
        /// Imports Simbad object types through the same progress path. The delegate reports two
        /// plain messages, neither containing "%", so the bar does not move until success sets it
        /// to 100 and the success message replaces the count message.
        /// </summary>
        private async Task ImportAllSimbadObjectTypes()
        {
            isImporting = true;
            importStatus = "Starting import of all Simbad object types...";
            cts = new CancellationTokenSource();
            
            try
            {
                await ImportWithProgress(async (progress, token) =>
                {
                    progress.Report("Importing Simbad object types...");
                    // The returned count only feeds the progress message; the status the user sees
                    // last is the success message set by ImportWithProgress.
                    int importedCount = await SimbadObjectTypeService.ImportObjectTypesFromSimbadAsync();
                    progress.Report($"Successfully imported {importedCount} Simbad object types");
                }, "All Simbad object types imported successfully!");
            }
            catch (Exception ex)
            {
                // ImportWithProgress already catches exceptions from the delegate itself, so this
                // handler only sees exceptions thrown outside that delegate's try block, and
                // restores the idle state itself.
                importStatus = $"Error importing Simbad object types: {ex.Message}";
                Logger.LogError(ex, "Error importing Simbad object types");
                isImporting = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        
        /// <summary>
        /// Imports one catalog chosen in the dropdown by mapping its name to a pattern and handing
        /// that to the catalog import service.
        /// </summary>
        private async Task ImportSelectedCatalog()
        {
            // The isImporting check makes a second click during a running import do nothing, since
            // this button is never disabled.
            if (string.IsNullOrEmpty(selectedCatalog) || isImporting) return;
            
            isImporting = true;
            importStatus = $"Starting import of {selectedCatalog} catalog...";
            cts = new CancellationTokenSource();
            
            // The lookup ignores case, and every name in availableCatalogs has a key in
            // catalogPatterns, so only a value outside that list reaches the else branch. For
            // example, "Sharpless" becomes the pattern "SH %", and "Melotte" becomes "%Melotte%".
            if (catalogPatterns.TryGetValue(selectedCatalog, out var pattern))
            {
                var importDto = new CatalogImportDto
                {
                    CatalogPattern = pattern
                };
                
                // The lambda captures importDto and receives the progress sink and token from
                // ImportWithProgress, which handles status, errors and cleanup.
                await ImportWithProgress(async (progress, token) =>
                {
                    await ImportService.ImportObjectsByCatalogAsync(importDto, progress, token);
                }, $"Successfully imported {selectedCatalog} catalog!");
            }
            else
            {
                // No import runs here, so the flag is cleared directly and the page re-rendered to
                // show the message in the status panel.
                importStatus = $"No pattern found for catalog: {selectedCatalog}";
                isImporting = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Runs the constellation update for all deep sky objects as one service call with
        /// batchSize 100000. No progress is reported while the call runs: the panel shows the
        /// starting text until it returns with the success or error message.
        /// </summary>
        private async Task UpdateAllConstellations()
        {
            isUpdatingConstellations = true;
            constellationUpdateStatus = "Starting constellation updates...";

            try
            {
                await DeepSkyObjectService.UpdateAllConstellationsAsync(batchSize: 100000);
                constellationUpdateStatus = "Constellation updates completed successfully!";
            }
            catch (Exception ex)
            {
                constellationUpdateStatus = $"Error updating constellations: {ex.Message}";
                Logger.LogError(ex, "Error updating constellations");
            }
            finally
            {
                // Clearing the flag in finally re-enables the button and restores its caption
                // whether the update succeeded or threw.
                isUpdatingConstellations = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        
        /// <summary>
        /// Shared runner for all imports. It builds a Progress&lt;string&gt; whose callback copies
        /// each report into importStatus and, when the text holds a number directly before the
        /// first "%", into the bar value. It then awaits the delegate with a fresh token and maps
        /// the outcome to a final status: successMessage and 100 on success, a cancel message on
        /// OperationCanceledException, or "Error: " plus the exception message otherwise.
        /// </summary>
        private async Task ImportWithProgress(Func<IProgress<string>, CancellationToken, Task> importAction, string successMessage)
        {
            cts = new CancellationTokenSource();
            
            // Progress<T> runs the callback through the synchronization context captured here, or
            // the thread pool if there is none; the callback therefore ends with InvokeAsync so
            // that rendering runs on the component's dispatcher.
            var progress = new Progress<string>(status =>
            {
                importStatus = status;
                
                // Update progress percentage if the status contains a percentage
                if (status.Contains("%"))
                {
                    // Takes the last space-separated word before the first "%". For "Importing NGC
                    // 45% done" this gives "45", so the bar shows 45; for "45 %" it gives an empty
                    // string, TryParse fails and the bar keeps its previous value.
                    var percentText = status.Split('%')[0].Split(' ').Last();
                    if (int.TryParse(percentText, out int percent))
                    {
                        // A report such as "150%" is clamped to 100, and "-5%" to 0.
                        importProgressValue = Math.Clamp(percent, 0, 100);
                    }
                }
                
                // The callback is a void Action, so the render request is queued without awaiting
                // it.
                InvokeAsync(StateHasChanged);
            });
            
            try
            {
                // The token comes from the source created just above; CancelImport signals it, and
                // the import only stops if the delegate observes the token.
                await importAction(progress, cts.Token);
                importStatus = successMessage;
                importProgressValue = 100;
            }
            catch (OperationCanceledException)
            {
                importStatus = "Import cancelled by user.";
                Logger.LogInformation("Import operation was cancelled.");
            }
            catch (Exception ex)
            {
                importStatus = $"Error: {ex.Message}";
                Logger.LogError(ex, "Import operation failed");
            }
            finally
            {
                // Runs after success, cancel and failure alike. The import buttons are re-enabled
                // and the Cancel button stops rendering in every case; the status panel stays
                // with the final message.
                isImporting = false;
                // Disposing and then nulling the source means a Cancel click that arrives after
                // the import has ended reaches cts?.Cancel() on null and does nothing.
                cts?.Dispose();
                cts = null;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Requests cancellation of the running import and shows an interim message. The final
        /// "Import cancelled by user." text replaces it only when the delegate throws
        /// OperationCanceledException; if the delegate finishes normally, the success message
        /// replaces it instead.
        /// </summary>
        private void CancelImport()
        {
            cts?.Cancel();
            importStatus = "Cancellation requested...";
        }

        /// <summary>
        /// Saves images for the chosen catalog in one service call with the chosen batch size, then
        /// reports the saved count or the service's failure message in lastImageSaveResult. The
        /// progress bar stays at 0 during the call and is set to 100 only on success.
        /// </summary>
        private async Task SaveImagesForCatalog()
        {
            if (string.IsNullOrEmpty(selectedImageCatalog))
            {
                // Only the alert text is set; no busy state is entered, so the page simply shows
                // the hint.
                lastImageSaveResult = "Please select a catalog first.";
                return;
            }

            isSavingImages = true;
            imageSaveStatus = "Starting image save process...";
            // The bar value and last result are reset before each run, so the alert from a
            // previous save vanishes while the new one runs.
            imageSaveProgressValue = 0;
            lastImageSaveResult = string.Empty;

            // Renders the busy state, with Cancel button and progress panel, before the service
            // call starts.
            await InvokeAsync(StateHasChanged);

            try
            {
                var response = await ImageService.SaveCatalogImagesAsync(selectedImageCatalog, imageBatchSize);
                
                // A response with Success false is reported through response.Message without
                // throwing; only exceptions from the call itself reach the catch block.
                if (response.Success)
                {
                    lastImageSaveResult = $"Successfully saved {response.SavedCount} images for {selectedImageCatalog} catalog.";
                    imageSaveStatus = "Image saving completed successfully!";
                    imageSaveProgressValue = 100;
                }
                else
                {
                    lastImageSaveResult = $"Image saving failed: {response.Message}";
                    imageSaveStatus = "Image saving failed.";
                }
            }
            catch (Exception ex)
            {
                lastImageSaveResult = $"Error saving images: {ex.Message}";
                imageSaveStatus = "Error occurred during image saving.";
                Logger.LogError(ex, "Error saving images for catalog {Catalog}", selectedImageCatalog);
            }
            finally
            {
                // Clearing the flag removes the Cancel button and the progress panel; the outcome
                // then stays visible through lastImageSaveResult.
                isSavingImages = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Does not stop the running save: it only replaces the status and result texts.
        /// SaveImagesForCatalog overwrites both when the service call returns.
        /// </summary>
        private void CancelImageSaving()
        {
            imageSaveStatus = "Cancellation not supported during image saving.";
            lastImageSaveResult = "Image saving cannot be cancelled once started. Please wait for completion.";
        }

        /// <summary>
        /// Each navigation handler moves to a fixed admin sub-page with NavigationManager; none of
        /// them passes parameters or checks state first.
        /// </summary>
        private void NavigateToLicenseManagement()
        {
            Navigation.NavigateTo("/admin/licenses");
        }

        private void NavigateToEmailSettings()
        {
            Navigation.NavigateTo("/admin/email");
        }

        private void NavigateToUsers()
        {
            Navigation.NavigateTo("/admin/users");
        }

        private void NavigateToDiagnostics()
        {
            Navigation.NavigateTo("/admin/diagnostics");
        }
    }
}
