/*
 * Renders an admin-only moderation page and carries out its actions through the community target,
 * deep sky object and offline DSO database services. LoadAsync fetches comments, reported direct
 * messages, AstroBin links, curation candidates and database info in parallel into private fields,
 * and BuildRenderTree draws every section from those fields on each render. Each moderation and
 * curation-state button calls one service method, sets _statusMessage on success and then calls
 * LoadAsync so the lists reflect the server, while any exception is caught and shown through
 * _error. Creating a catalog entry goes through a modal draft held in _dsoDraft, and publishing
 * sends the version text held in _publishVersion, which SuggestNextDatabaseVersion seeds.
 */
namespace Blazor.UI.RCL.Components.Pages.Settings.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Blazor.Services.Api.DSO;
    using Blazor.Services.Api.DSO.Interfaces;
    using Blazor.Services.Api.Targets.Interfaces;
    using Blazor.UI.RCL.Services;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Shared.Model.DTO.ATarget;
    using Shared.Model.DTO.DSO;

    /// <summary>
    /// Role-based authorization limits the page to users in the Admin role, and the Route attribute
    /// makes this hand-built component addressable at /admin/community-targets.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Route("/admin/community-targets")]
    public class AdminCommunityTargets : ApplicationComponentBase
    {
        /// <summary>
        /// Shared class list for every input and the textarea in the create-DSO dialog. The
        /// publish-version input carries its own string that differs only in its dark background
        /// shade, so editing this constant does not restyle that input.
        /// </summary>
        private const string InputClasses = "w-full rounded-lg border border-gray-300 bg-white px-3 py-2 text-sm text-gray-900 dark:border-gray-700 dark:bg-gray-950 dark:text-white";
        /// <summary>
        /// Composite format string for a field label: string.Format puts the label text at {0}, and
        /// the result goes through AddMarkupContent, which inserts it as raw HTML without encoding,
        /// so only fixed literal label text belongs there. The trailing newline and spaces
        /// reproduce the whitespace between the label and the input that follows it.
        /// </summary>
        private const string LabelMarkup = "<label class=\"mb-1 block text-xs font-medium text-gray-700 dark:text-gray-300\">{0}</label>\n                    ";

        /// <summary>
        /// Used by the Open DSO Manager button, which is its only caller in this component.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Supplies the database summary during LoadAsync and performs the publish in
        /// PublishStaticDatabaseAsync.
        /// </summary>
        [Inject]
        private IDsoOfflineApiService DsoOfflineService { get; set; } = default!;

        /// <summary>
        /// Called only by CreateAndLinkDsoAsync to create the new catalog entry before the
        /// community target is linked to it.
        /// </summary>
        [Inject]
        private IDeepSkyObjectApiService DsoService { get; set; } = default!;

        /// <summary>
        /// Supplies all four moderation lists and receives every comment, message, link and
        /// curation update made from this page.
        /// </summary>
        [Inject]
        private ICommunityTargetApiService CommunityTargetService { get; set; } = default!;

        /// <summary>
        /// The four list fields are replaced with new List instances on each successful LoadAsync
        /// and are never changed in place; the render loops read them directly, so a failed load
        /// leaves the previous contents on screen.
        /// </summary>
        private List<CommunityTargetCommentDto> _comments = new();
        private List<CommunityDirectMessageModerationItemDto> _reportedMessages = new();
        private List<CommunityTargetAstroBinLinkDto> _astroBinLinks = new();
        private List<CommunityTargetAdminCurationCandidateDto> _curationCandidates = new();
        /// <summary>
        /// Database summary from the last successful load; null before the first load completes or
        /// when the service returns null, in which case each header value shows Unknown and the
        /// version suggestion falls back to a generated timestamp.
        /// </summary>
        private Shared.Model.DTO.DSO.DsoOfflineDatabaseInfoDto? _dsoInfo;
        /// <summary>
        /// Each of _error and _statusMessage drives one banner that renders only when the string is
        /// non-blank. _error is cleared at the start of every load, when the draft dialog opens and
        /// before create or publish attempts, while _statusMessage is only replaced by the next
        /// success message, so both banners can be visible together.
        /// </summary>
        private string _error = string.Empty;
        private string _statusMessage = string.Empty;
        /// <summary>
        /// Text bound to the release version input. LoadAsync seeds it only while it is blank, so
        /// text an admin typed survives Refresh; after a successful publish it is replaced with the
        /// next suggested version.
        /// </summary>
        private string _publishVersion = string.Empty;
        /// <summary>
        /// Busy flags for publish and create: each is set before the first await of its operation
        /// and reset in a finally block, and while set it disables the matching button and switches
        /// its caption.
        /// </summary>
        private bool _isPublishing;
        /// <summary>
        /// Shows the create-DSO modal; set only by OpenCreateDsoDialog and cleared only by
        /// CloseCreateDsoDialog.
        /// </summary>
        private bool _showCreateDsoDialog;
        private bool _isCreatingDso;
        /// <summary>
        /// Id of the community target the new DSO will be linked to. It is non-null only between
        /// OpenCreateDsoDialog and CloseCreateDsoDialog, and when it is null the create button is
        /// disabled and CreateAndLinkDsoAsync returns without calling any service.
        /// </summary>
        private Guid? _dsoDraftCommunityTargetId;
        private string _dsoDraftTargetName = string.Empty;
        /// <summary>
        /// Editable payload bound field by field to the dialog inputs and passed to
        /// CreateDeepSkyObjectAsync; a fresh instance is assigned on open and on close so values
        /// from one draft never carry into the next.
        /// </summary>
        private DeepSkyObjectCreateUpdateDto _dsoDraft = new();
        /// <summary>
        /// Selected curation filter, starting at Pending so the list opens on targets still
        /// awaiting a decision; changing it re-filters the candidates already loaded and makes no
        /// server call.
        /// </summary>
        private AdminCurationFilter _curationFilter = AdminCurationFilter.Pending;

        /// <summary>
        /// Builds the whole page by hand. Sequence numbers are fixed literals that increase in
        /// source order and the renderer diffs frames by them, so a loop reuses the same numbers
        /// for every item it emits and any new frame needs its own distinct literal. SetKey is
        /// never called, so looped cards are matched by position when a list changes between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "max-w-7xl mx-auto p-4 space-y-6");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col gap-3 lg:flex-row lg:items-start lg:justify-between");
            // Static title and description emitted as raw markup in one frame; it has no dynamic
            // parts, so it is never re-diffed.
            builder.AddMarkupContent(4, "<div><h1 class=\"text-2xl font-bold text-gray-900 dark:text-white\">Community Target Moderation</h1>\n            <p class=\"text-sm text-gray-600 dark:text-gray-400\">Review public comments, AstroBin attachments, curate DSO coverage, create missing DSO catalog entries, and publish a fresh DSO database version when catalog changes are ready.</p></div>\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex flex-wrap gap-2");
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "rounded-lg border border-gray-300 px-3 py-2 text-sm font-medium text-gray-700 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-200 dark:hover:bg-gray-800");
            // The top Refresh button and each section's Refresh button all call the same
            // LoadAsync, so any of them reloads every section together with the database info, not
            // only its own list.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddMarkupContent(10, "\n                Refresh\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n            ");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "rounded-lg border border-sky-300 px-3 py-2 text-sm font-medium text-sky-700 hover:bg-sky-50 dark:border-sky-900 dark:text-sky-300 dark:hover:bg-sky-950/40");
            // Client-side navigation to the DSO manager route; nothing from this page's draft or
            // typed version is passed along.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin/dso")));
            builder.AddMarkupContent(15, "\n                Open DSO Manager\n            ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n\n    ");

            builder.OpenElement(17, "section");
            builder.AddAttribute(18, "class", "rounded-2xl border border-sky-200 bg-sky-50/80 p-5 shadow-sm dark:border-sky-900 dark:bg-sky-950/30");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "grid gap-4 xl:grid-cols-[1.7fr_1fr]");
            // Static help text naming the curation buttons further down; if a button caption
            // changes there, this text has to be edited to match, since nothing ties the two
            // together.
            builder.AddMarkupContent(21,
                "<div class=\"space-y-3\"><div><h2 class=\"text-lg font-semibold text-sky-950 dark:text-sky-100\">Quick Admin Help</h2>\n" +
                "                    <p class=\"text-sm text-sky-900/80 dark:text-sky-200/80\">\n" +
                "                        This page is the curation checkpoint between community targets and the main DSO catalog.\n" +
                "                    </p></div>\n" +
                "                <div class=\"grid gap-2 text-sm text-sky-950 dark:text-sky-100 md:grid-cols-2\"><div><span class=\"font-semibold\">Accept Suggestion:</span> link the target to an existing DSO.</div>\n" +
                "                    <div><span class=\"font-semibold\">Mark Likely Match:</span> probably catalog-covered, but not linked yet.</div>\n" +
                "                    <div><span class=\"font-semibold\">Mark No Match:</span> keep it community-only.</div>\n" +
                "                    <div><span class=\"font-semibold\">Needs New DSO:</span> it is a real DSO that does not exist in our catalog yet.</div>\n" +
                "                    <div><span class=\"font-semibold\">Draft New DSO:</span> open a prefilled DSO create form from the community target.</div>\n" +
                "                    <div><span class=\"font-semibold\">Publish DSO DB Version:</span> regenerate the downloadable/static DSO database so clients see a new version.</div></div></div>\n\n            ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "rounded-xl border border-sky-200 bg-white/80 p-4 dark:border-sky-900 dark:bg-gray-950/40");
            builder.AddMarkupContent(24, "<h3 class=\"text-sm font-semibold text-gray-900 dark:text-white\">Publish DSO DB Version</h3>\n                ");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "mt-2 space-y-1 text-xs text-gray-600 dark:text-gray-300");

            builder.OpenElement(27, "div");
            builder.AddContent(28, "Server version: ");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "font-semibold");
            // The null-forgiving access runs only when the version is non-blank, and a non-blank
            // version implies _dsoInfo is non-null because IsNullOrWhiteSpace returns true for the
            // null produced by the conditional access.
            builder.AddContent(31, string.IsNullOrWhiteSpace(_dsoInfo?.DatabaseVersion) ? "Unknown" : _dsoInfo!.DatabaseVersion);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n                    ");

            builder.OpenElement(33, "div");
            builder.AddContent(34, "Objects: ");
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "font-semibold");
            // The null-conditional access makes the whole expression null when _dsoInfo is null,
            // so the Unknown fallback applies; otherwise TotalObjects is formatted with the
            // current culture's group separators, for example 12345 as 12,345 under an English
            // culture.
            builder.AddContent(37, _dsoInfo?.TotalObjects.ToString("N0") ?? "Unknown");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n                    ");

            builder.OpenElement(39, "div");
            builder.AddContent(40, "Last updated: ");
            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "font-semibold");
            // FormatDate shows Unknown when there is no summary or no LastUpdated value.
            builder.AddContent(43, FormatDate(_dsoInfo?.LastUpdated));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n                ");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "mt-3");
            // Label text is a fixed literal, as LabelMarkup requires because it is inserted as raw
            // markup.
            builder.AddMarkupContent(47, string.Format(LabelMarkup, "New release version"));
            builder.OpenElement(48, "input");
            builder.AddAttribute(49, "class", "w-full rounded-lg border border-gray-300 bg-white px-3 py-2 text-sm text-gray-900 dark:border-gray-700 dark:bg-gray-900 dark:text-white");
            builder.AddAttribute(50, "value", BindConverter.FormatValue(_publishVersion));
            // The binder writes the browser value back to _publishVersion on the change event,
            // which for a text input fires when the box loses focus or Enter is pressed, not on
            // each keystroke; SetUpdatesAttributeName tells the renderer this handler updates the
            // value attribute so the browser text and the field stay in step.
            builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _publishVersion = value!, _publishVersion));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n                ");

            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "mt-3 w-full rounded-lg bg-sky-600 px-3 py-2 text-sm font-medium text-white hover:bg-sky-500 disabled:cursor-not-allowed disabled:opacity-60");
            // Disabled while a publish is in flight or while the version text is blank;
            // PublishStaticDatabaseAsync repeats the blank check itself and reports it through
            // _error.
            builder.AddAttribute(55, "disabled", _isPublishing || string.IsNullOrWhiteSpace(_publishVersion));
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PublishStaticDatabaseAsync));
            // Caption follows _isPublishing, which is set before the publish call is awaited, so
            // any render while the request is pending shows Publishing....
            builder.AddContent(57, _isPublishing ? "Publishing..." : "Publish DSO DB Version");
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n                ");
            builder.AddMarkupContent(59, "<p class=\"mt-2 text-xs text-gray-500 dark:text-gray-400\">Use this after adding or editing DSOs so app clients detect a fresh catalog version.</p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Success banner; it sits above the error banner, and both can show at once when an
            // action succeeds but the reload after it fails.
            if (!string.IsNullOrWhiteSpace(_statusMessage))
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "rounded-lg border border-emerald-200 bg-emerald-50 p-4 text-sm text-emerald-700 dark:border-emerald-900 dark:bg-emerald-950/30 dark:text-emerald-300");
                builder.AddContent(62, _statusMessage);
                builder.CloseElement();
            }

            // Error banner showing the message of the last caught exception or the publish-version
            // validation message.
            if (!string.IsNullOrWhiteSpace(_error))
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "rounded-lg border border-red-200 bg-red-50 p-4 text-sm text-red-700 dark:border-red-900 dark:bg-red-950/40 dark:text-red-300");
                builder.AddContent(65, _error);
                builder.CloseElement();
            }

            // Three-column grid on extra-large screens holding the comments, reported chats and
            // AstroBin link sections; the curation section is emitted after this grid closes, so
            // it spans the full width below it.
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "grid gap-6 xl:grid-cols-3");

            // Latest comments
            builder.OpenElement(68, "section");
            builder.AddAttribute(69, "class", "rounded-2xl border border-gray-200 bg-white p-5 shadow-sm dark:border-gray-700 dark:bg-gray-900");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "flex items-center justify-between");
            builder.AddMarkupContent(72, "<h2 class=\"text-lg font-semibold text-gray-900 dark:text-white\">Latest Comments</h2>\n                ");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "class", "text-sm font-medium text-sky-600 hover:text-sky-500 dark:text-sky-400");
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddContent(76, "Refresh");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(77, "\n            ");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "mt-4 space-y-3");
            // One card per loaded comment; unlike the chats and curation sections there is no
            // empty-state text, so an empty list leaves this container blank. The foreach variable
            // is fresh for each iteration, so each card's button lambdas act on their own comment.
            foreach (var comment in _comments)
            {
                builder.OpenElement(80, "article");
                builder.AddAttribute(81, "class", "rounded-xl border border-gray-200 p-4 text-sm dark:border-gray-700");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "flex items-center justify-between gap-3");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "font-semibold text-gray-900 dark:text-white");
                builder.AddContent(86, comment.UserDisplayName);
                builder.CloseElement();
                builder.AddMarkupContent(87, "\n                            ");
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "flex flex-wrap items-center gap-2 text-xs");
                // The report badge appears only for comments with at least one report, whereas
                // every reported chat card shows its badge unconditionally.
                if (comment.ReportCount > 0)
                {
                    builder.OpenElement(90, "span");
                    builder.AddAttribute(91, "class", "rounded-full bg-amber-50 px-2.5 py-1 text-amber-700 dark:bg-amber-950/40 dark:text-amber-300");
                    builder.AddContent(92, comment.ReportCount);
                    builder.AddContent(93, " report(s)");
                    builder.CloseElement();
                }

                builder.OpenElement(94, "span");
                builder.AddAttribute(95, "class", "text-gray-500 dark:text-gray-400");
                // Status is rendered through the enum's default string conversion, so the badge
                // shows the member name, such as Hidden.
                builder.AddContent(96, comment.Status);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(97, "\n                        ");
                builder.OpenElement(98, "p");
                builder.AddAttribute(99, "class", "mt-3 whitespace-pre-wrap text-gray-700 dark:text-gray-300");
                builder.AddContent(100, comment.Body);
                builder.CloseElement();
                builder.AddMarkupContent(101, "\n                        ");
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "mt-3 flex flex-wrap gap-2");
                builder.OpenElement(104, "button");
                builder.AddAttribute(105, "class", "rounded-md border border-gray-300 px-2.5 py-1 text-xs dark:border-gray-700");
                // The three buttons send Visible, Hidden and Deleted respectively; each passes the
                // whole comment so ModerateCommentAsync can resend its body unchanged alongside
                // the new status.
                builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateCommentAsync(comment, CommunityTargetCommentStatus.Visible)));
                builder.AddContent(107, "Visible");
                builder.CloseElement();
                builder.AddMarkupContent(108, "\n                            ");
                builder.OpenElement(109, "button");
                builder.AddAttribute(110, "class", "rounded-md border border-amber-300 px-2.5 py-1 text-xs text-amber-700 dark:border-amber-800 dark:text-amber-300");
                builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateCommentAsync(comment, CommunityTargetCommentStatus.Hidden)));
                builder.AddContent(112, "Hide");
                builder.CloseElement();
                builder.AddMarkupContent(113, "\n                            ");
                builder.OpenElement(114, "button");
                builder.AddAttribute(115, "class", "rounded-md border border-red-300 px-2.5 py-1 text-xs text-red-700 dark:border-red-900 dark:text-red-300");
                builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateCommentAsync(comment, CommunityTargetCommentStatus.Deleted)));
                builder.AddContent(117, "Delete");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(118, "\n\n        ");

            // Reported chats
            builder.OpenElement(119, "section");
            builder.AddAttribute(120, "class", "rounded-2xl border border-gray-200 bg-white p-5 shadow-sm dark:border-gray-700 dark:bg-gray-900");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "flex items-center justify-between");
            builder.AddMarkupContent(123, "<h2 class=\"text-lg font-semibold text-gray-900 dark:text-white\">Reported Chats</h2>\n                ");
            builder.OpenElement(124, "button");
            builder.AddAttribute(125, "class", "text-sm font-medium text-sky-600 hover:text-sky-500 dark:text-sky-400");
            builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddContent(127, "Refresh");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n            ");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "mt-4 space-y-3");
            // Empty-state text for chats; the non-empty branch renders one card per reported
            // message.
            if (_reportedMessages.Count == 0)
            {
                builder.AddMarkupContent(131, "<div class=\"rounded-xl border border-dashed border-gray-300 p-4 text-sm text-gray-500 dark:border-gray-700 dark:text-gray-400\">\n                        No reported direct messages yet.\n                    </div>");
            }
            else
            {
                foreach (var message in _reportedMessages)
                {
                    builder.OpenElement(132, "article");
                    builder.AddAttribute(133, "class", "rounded-xl border border-gray-200 p-4 text-sm dark:border-gray-700");
                    builder.OpenElement(134, "div");
                    builder.AddAttribute(135, "class", "flex items-start justify-between gap-3");
                    builder.OpenElement(136, "div");
                    builder.OpenElement(137, "div");
                    builder.AddAttribute(138, "class", "font-semibold text-gray-900 dark:text-white");
                    // Sender and recipient names go through GetDisplayLabel, which prefers the
                    // display name, then the user name, then Unknown user.
                    builder.AddContent(139, GetDisplayLabel(message.SenderDisplayName, message.SenderUserName));
                    builder.CloseElement();
                    builder.AddMarkupContent(140, "\n                                    ");
                    builder.OpenElement(141, "div");
                    builder.AddAttribute(142, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                    builder.AddMarkupContent(143, "\n                                        To ");
                    builder.AddContent(144, GetDisplayLabel(message.OtherUserDisplayName, message.OtherUserName));
                    builder.CloseElement();
                    // The target line is emitted only when the message carries a non-blank
                    // community target name.
                    if (!string.IsNullOrWhiteSpace(message.CommunityTargetName))
                    {
                        builder.OpenElement(145, "div");
                        builder.AddAttribute(146, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                        builder.AddContent(147, "Target: ");
                        builder.AddContent(148, message.CommunityTargetName);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(149, "\n                                ");
                    builder.OpenElement(150, "div");
                    builder.AddAttribute(151, "class", "flex flex-wrap items-center gap-2 text-xs");
                    builder.OpenElement(152, "span");
                    builder.AddAttribute(153, "class", "rounded-full bg-amber-50 px-2.5 py-1 text-amber-700 dark:bg-amber-950/40 dark:text-amber-300");
                    // Total report count for the message; it can exceed the number of report rows
                    // listed below, which are capped at three.
                    builder.AddContent(154, message.ReportCount);
                    builder.AddContent(155, " report(s)");
                    builder.CloseElement();
                    builder.AddMarkupContent(156, "\n                                    ");
                    builder.OpenElement(157, "span");
                    // Badge colour comes from GetMessageStatusBadgeClasses, with a sky fallback
                    // for any status it does not list.
                    builder.AddAttribute(158, "class", GetMessageStatusBadgeClasses(message.Status));
                    builder.AddContent(159, message.Status);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(160, "\n\n                            ");
                    builder.OpenElement(161, "p");
                    builder.AddAttribute(162, "class", "mt-3 whitespace-pre-wrap break-words text-gray-700 dark:text-gray-300");
                    builder.AddContent(163, message.Body);
                    builder.CloseElement();
                    builder.AddMarkupContent(164, "\n\n                            ");
                    builder.OpenElement(165, "div");
                    builder.AddAttribute(166, "class", "mt-3 space-y-2");
                    // Shows at most the first three reports in the order the service returned
                    // them, so a message with five reports shows 5 report(s) in the badge but
                    // three report rows.
                    foreach (var report in message.Reports.Take(3))
                    {
                        builder.OpenElement(167, "div");
                        builder.AddAttribute(168, "class", "rounded-lg bg-gray-50 p-3 text-xs dark:bg-gray-800/80");
                        builder.OpenElement(169, "div");
                        builder.AddAttribute(170, "class", "flex flex-wrap items-center justify-between gap-2");
                        builder.OpenElement(171, "div");
                        builder.AddAttribute(172, "class", "font-medium text-gray-700 dark:text-gray-200");
                        builder.AddContent(173, GetDisplayLabel(report.ReportedByDisplayName, report.ReportedByUserName));
                        builder.CloseElement();
                        builder.AddMarkupContent(174, "\n                                            ");
                        builder.OpenElement(175, "div");
                        builder.AddAttribute(176, "class", "text-gray-500 dark:text-gray-400");
                        builder.AddContent(177, report.Reason);
                        builder.AddMarkupContent(178, " • ");
                        // Report time goes through FormatDate, which appends a literal UTC label
                        // to the formatted value.
                        builder.AddContent(179, FormatDate(report.CreatedAt));
                        builder.CloseElement();
                        builder.CloseElement();
                        if (!string.IsNullOrWhiteSpace(report.Details))
                        {
                            builder.OpenElement(180, "div");
                            builder.AddAttribute(181, "class", "mt-1 whitespace-pre-wrap break-words text-gray-600 dark:text-gray-300");
                            builder.AddContent(182, report.Details);
                            builder.CloseElement();
                        }

                        // The reviewed line appears only once a report has a review time.
                        if (report.ReviewedAt.HasValue)
                        {
                            builder.OpenElement(183, "div");
                            builder.AddAttribute(184, "class", "mt-1 text-emerald-700 dark:text-emerald-300");
                            builder.AddContent(185, "Reviewed ");
                            builder.AddContent(186, FormatDate(report.ReviewedAt));
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(187, "\n\n                            ");
                    builder.OpenElement(188, "div");
                    builder.AddAttribute(189, "class", "mt-3 flex flex-wrap gap-2");
                    builder.OpenElement(190, "button");
                    builder.AddAttribute(191, "class", "rounded-md border border-gray-300 px-2.5 py-1 text-xs dark:border-gray-700");
                    // Only Visible and Removed can be chosen here; the Hidden and Draft statuses
                    // exist in the enum and get badge colours but have no button on this page.
                    builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateDirectMessageAsync(message, CommunityDirectMessageStatus.Visible)));
                    builder.AddContent(193, "Keep Visible");
                    builder.CloseElement();
                    builder.AddMarkupContent(194, "\n                                ");
                    builder.OpenElement(195, "button");
                    builder.AddAttribute(196, "class", "rounded-md border border-red-300 px-2.5 py-1 text-xs text-red-700 dark:border-red-900 dark:text-red-300");
                    builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateDirectMessageAsync(message, CommunityDirectMessageStatus.Removed)));
                    builder.AddContent(198, "Remove");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(199, "\n\n        ");

            // AstroBin links
            builder.OpenElement(200, "section");
            builder.AddAttribute(201, "class", "rounded-2xl border border-gray-200 bg-white p-5 shadow-sm dark:border-gray-700 dark:bg-gray-900");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "flex flex-col gap-3");
            builder.OpenElement(204, "div");
            builder.AddAttribute(205, "class", "flex items-center justify-between");
            builder.AddMarkupContent(206, "<div><h2 class=\"text-lg font-semibold text-gray-900 dark:text-white\">AstroBin Links</h2></div>\n                    ");
            builder.OpenElement(207, "button");
            builder.AddAttribute(208, "class", "text-sm font-medium text-sky-600 hover:text-sky-500 dark:text-sky-400");
            builder.AddAttribute(209, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddContent(210, "Refresh");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(211, "\n            ");
            builder.OpenElement(212, "div");
            builder.AddAttribute(213, "class", "mt-4 space-y-3");
            foreach (var link in _astroBinLinks)
            {
                builder.OpenElement(214, "article");
                builder.AddAttribute(215, "class", "rounded-xl border border-gray-200 p-4 text-sm dark:border-gray-700");
                builder.OpenElement(216, "div");
                builder.AddAttribute(217, "class", "font-semibold text-gray-900 dark:text-white");
                // Falls back to the raw URL when the link has no non-blank title, so every card
                // has a heading.
                builder.AddContent(218, !string.IsNullOrWhiteSpace(link.Title) ? link.Title : link.AstroBinUrl);
                builder.CloseElement();
                builder.AddMarkupContent(219, "\n                        ");
                builder.OpenElement(220, "div");
                builder.AddAttribute(221, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                builder.AddContent(222, "Added by ");
                builder.AddContent(223, link.AddedByDisplayName);
                builder.CloseElement();
                builder.AddMarkupContent(224, "\n                        ");
                builder.OpenElement(225, "div");
                builder.AddAttribute(226, "class", "mt-3 flex flex-wrap gap-2");
                builder.OpenElement(227, "a");
                // The stored URL is used as the link target as received; opening in a new tab with
                // noopener and noreferrer keeps the opened page from reaching this window through
                // window.opener and stops the browser from sending a referrer.
                builder.AddAttribute(228, "href", link.AstroBinUrl);
                builder.AddAttribute(229, "target", "_blank");
                builder.AddAttribute(230, "rel", "noopener noreferrer");
                builder.AddAttribute(231, "class", "rounded-md border border-gray-300 px-2.5 py-1 text-xs dark:border-gray-700");
                builder.AddContent(232, "Open");
                builder.CloseElement();
                builder.AddMarkupContent(233, "\n                            ");
                builder.OpenElement(234, "button");
                builder.AddAttribute(235, "class", "rounded-md border border-gray-300 px-2.5 py-1 text-xs dark:border-gray-700");
                // Keep sends IsRemoved false and Remove sends IsRemoved true through the same
                // ModerateAstroBinLinkAsync call.
                builder.AddAttribute(236, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateAstroBinLinkAsync(link, false)));
                builder.AddContent(237, "Keep");
                builder.CloseElement();
                builder.AddMarkupContent(238, "\n                            ");
                builder.OpenElement(239, "button");
                builder.AddAttribute(240, "class", "rounded-md border border-red-300 px-2.5 py-1 text-xs text-red-700 dark:border-red-900 dark:text-red-300");
                builder.AddAttribute(241, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModerateAstroBinLinkAsync(link, true)));
                builder.AddContent(242, "Remove");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(243, "\n\n    ");

            // DSO curation
            builder.OpenElement(244, "section");
            builder.AddAttribute(245, "class", "mt-6 rounded-2xl border border-gray-200 bg-white p-5 shadow-sm dark:border-gray-700 dark:bg-gray-900");
            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "class", "flex flex-col gap-3");
            builder.OpenElement(248, "div");
            builder.AddAttribute(249, "class", "flex items-center justify-between");
            builder.AddMarkupContent(250, "<div><h2 class=\"text-lg font-semibold text-gray-900 dark:text-white\">DSO Curation</h2>\n                    <p class=\"text-xs text-gray-500 dark:text-gray-400\">Track link status, missing catalog entries, and curator decisions.</p></div>\n                ");
            builder.OpenElement(251, "button");
            builder.AddAttribute(252, "class", "text-sm font-medium text-sky-600 hover:text-sky-500 dark:text-sky-400");
            builder.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddContent(254, "Refresh");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(255, "\n            ");
            builder.OpenElement(256, "div");
            builder.AddAttribute(257, "class", "flex flex-wrap gap-2");
            // One button per enum value in declared order, since Enum.GetValues returns values
            // sorted by their underlying number: Pending, Needs New DSO, Linked, No Match, All. A
            // click only assigns _curationFilter, and the render after the event applies it; each
            // count covers all loaded candidates, not only the displayed ones.
            foreach (var filter in Enum.GetValues<AdminCurationFilter>())
            {
                builder.OpenElement(258, "button");
                builder.AddAttribute(259, "class", GetFilterButtonClasses(filter));
                builder.AddAttribute(260, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _curationFilter = filter));
                builder.AddContent(261, GetFilterLabel(filter));
                builder.AddContent(262, " (");
                builder.AddContent(263, GetFilterCount(filter));
                builder.AddMarkupContent(264, ")\n                    ");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(265, "\n        ");
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "mt-4 space-y-3");
            // DisplayedCurationCandidates is a deferred query, so it is enumerated twice per
            // render, once by Any and once by the foreach, each time against the current
            // _curationCandidates and _curationFilter.
            if (!DisplayedCurationCandidates.Any())
            {
                builder.AddMarkupContent(268, "<div class=\"rounded-xl border border-dashed border-gray-300 p-4 text-sm text-gray-500 dark:border-gray-700 dark:text-gray-400\">\n                    No curation candidates match the current filter.\n                </div>");
            }
            else
            {
                foreach (var candidate in DisplayedCurationCandidates)
                {
                    builder.OpenElement(269, "article");
                    builder.AddAttribute(270, "class", "rounded-xl border border-gray-200 p-4 text-sm dark:border-gray-700");
                    builder.OpenElement(271, "div");
                    builder.AddAttribute(272, "class", "flex flex-wrap items-start justify-between gap-3");
                    builder.OpenElement(273, "div");
                    builder.OpenElement(274, "div");
                    builder.AddAttribute(275, "class", "font-semibold text-gray-900 dark:text-white");
                    builder.AddContent(276, candidate.Target.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(277, "\n                                ");
                    builder.OpenElement(278, "div");
                    builder.AddAttribute(279, "class", "mt-1 flex flex-wrap items-center gap-2 text-xs text-gray-500 dark:text-gray-400");
                    builder.OpenElement(280, "span");
                    // Badge colour and label both come from the target's coverage state, with
                    // Pending and any unlisted state sharing the sky Pending Review look.
                    builder.AddAttribute(281, "class", GetStateBadgeClasses(candidate.Target.LinkedDsoCoverageState));
                    builder.AddContent(282, GetStateLabel(candidate.Target.LinkedDsoCoverageState));
                    builder.CloseElement();
                    builder.AddMarkupContent(283, "\n                                    ");
                    builder.OpenElement(284, "span");
                    builder.AddContent(285, "Interaction score ");
                    builder.AddContent(286, candidate.InteractionScore);
                    builder.CloseElement();
                    if (!string.IsNullOrWhiteSpace(candidate.Target.ObjectType))
                    {
                        builder.OpenElement(287, "span");
                        builder.AddContent(288, "Type ");
                        builder.AddContent(289, candidate.Target.ObjectType);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    // The Linked chip depends only on the identifier string being non-blank,
                    // independently of the coverage state shown in the badge.
                    if (!string.IsNullOrWhiteSpace(candidate.Target.DeepSkyObjectIdentifier))
                    {
                        builder.OpenElement(290, "span");
                        builder.AddAttribute(291, "class", "rounded-full bg-emerald-50 px-2.5 py-1 text-xs font-medium text-emerald-700 dark:bg-emerald-950/40 dark:text-emerald-300");
                        builder.AddMarkupContent(292, "\n                                    Linked: ");
                        builder.AddContent(293, candidate.Target.DeepSkyObjectIdentifier);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(294, "\n\n                        ");
                    builder.OpenElement(295, "div");
                    builder.AddAttribute(296, "class", "mt-2 text-xs text-gray-500 dark:text-gray-400");
                    builder.AddMarkupContent(297, "\n                            RA ");
                    // Coordinates are shown with four decimals using the current culture, while
                    // the draft form inputs use the invariant culture, so the decimal separator
                    // can differ between the card and the dialog.
                    builder.AddContent(298, candidate.Target.RightAscension.ToString("F4"));
                    builder.AddContent(299, " h, Dec ");
                    builder.AddContent(300, candidate.Target.Declination.ToString("F4"));
                    builder.AddMarkupContent(301, " deg\n                        ");
                    builder.CloseElement();
                    builder.AddMarkupContent(302, "\n\n                        ");
                    builder.OpenElement(303, "div");
                    builder.AddAttribute(304, "class", "mt-3 rounded-lg bg-gray-50 p-3 dark:bg-gray-800/80");
                    builder.AddMarkupContent(305, "<div class=\"text-xs font-medium uppercase tracking-wide text-gray-500 dark:text-gray-400\">Suggestion</div>\n                            ");
                    builder.OpenElement(306, "div");
                    builder.AddAttribute(307, "class", "mt-1 text-sm text-gray-900 dark:text-white");
                    // The ?? fallback covers only a null identifier; an empty string renders as a
                    // blank line.
                    builder.AddContent(308, candidate.SuggestedDeepSkyObjectIdentifier ?? "No likely match yet");
                    builder.CloseElement();
                    // The reason line is shown only when non-blank; the same reason is copied into
                    // the draft notes by BuildDraftNotes.
                    if (!string.IsNullOrWhiteSpace(candidate.SuggestedReason))
                    {
                        builder.OpenElement(309, "div");
                        builder.AddAttribute(310, "class", "mt-1 text-xs text-gray-500 dark:text-gray-400");
                        builder.AddContent(311, candidate.SuggestedReason);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(312, "\n\n                        ");
                    builder.OpenElement(313, "p");
                    builder.AddAttribute(314, "class", "mt-3 text-xs text-gray-600 dark:text-gray-300");
                    // Help text comes from GetStateHelp, which has a default for Pending and any
                    // unlisted state.
                    builder.AddContent(315, GetStateHelp(candidate.Target.LinkedDsoCoverageState));
                    builder.CloseElement();
                    builder.AddMarkupContent(316, "\n\n                        ");
                    builder.OpenElement(317, "div");
                    builder.AddAttribute(318, "class", "mt-3 flex flex-wrap gap-2");
                    // Acceptance is offered whenever a suggestion exists and differs from the
                    // current link; this check does not consult IsLinked, so a target linked to
                    // another DSO still gets the button, and accepting relinks it to the
                    // suggestion.
                    if (CanAcceptSuggestion(candidate))
                    {
                        builder.OpenElement(319, "button");
                        builder.AddAttribute(320, "class", "rounded-md border border-emerald-300 px-2.5 py-1 text-xs text-emerald-700 dark:border-emerald-900 dark:text-emerald-300");
                        builder.AddAttribute(321, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcceptSuggestionAsync(candidate)));
                        builder.AddMarkupContent(322, "\n                                    Accept Suggestion\n                                ");
                        builder.CloseElement();
                    }

                    // The marking and draft buttons appear only for unlinked targets, where a
                    // target counts as linked by state or by having a DeepSkyObjectId, so a linked
                    // card offers at most Accept Suggestion and none of these buttons.
                    if (!IsLinked(candidate))
                    {
                        builder.OpenElement(323, "button");
                        builder.AddAttribute(324, "class", "rounded-md border border-amber-300 px-2.5 py-1 text-xs text-amber-700 dark:border-amber-800 dark:text-amber-300");
                        // LikelyCatalogCovered has no filter of its own, so after the reload a
                        // target marked here drops out of the Pending view and is listed only
                        // under All.
                        builder.AddAttribute(325, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkCurationAsync(candidate.Target.Id, CommunityTargetDsoCoverageState.LikelyCatalogCovered, candidate.Target.Name + " marked as likely catalog-covered.")));
                        builder.AddMarkupContent(326, "\n                                    Mark Likely Match\n                                ");
                        builder.CloseElement();
                        builder.AddMarkupContent(327, "\n                                ");
                        builder.OpenElement(328, "button");
                        builder.AddAttribute(329, "class", "rounded-md border border-gray-300 px-2.5 py-1 text-xs dark:border-gray-700");
                        // NoMatch and NeedsCatalogEntry each have a filter, so a target marked by
                        // either button moves from the Pending view into that filter's list after
                        // the reload.
                        builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkCurationAsync(candidate.Target.Id, CommunityTargetDsoCoverageState.NoMatch, candidate.Target.Name + " marked as no catalog match.")));
                        builder.AddMarkupContent(331, "\n                                    Mark No Match\n                                ");
                        builder.CloseElement();
                        builder.AddMarkupContent(332, "\n                                ");
                        builder.OpenElement(333, "button");
                        builder.AddAttribute(334, "class", "rounded-md border border-violet-300 px-2.5 py-1 text-xs text-violet-700 dark:border-violet-900 dark:text-violet-300");
                        builder.AddAttribute(335, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkCurationAsync(candidate.Target.Id, CommunityTargetDsoCoverageState.NeedsCatalogEntry, candidate.Target.Name + " marked as needing a new DSO catalog entry.")));
                        builder.AddMarkupContent(336, "\n                                    Needs New DSO\n                                ");
                        builder.CloseElement();
                        builder.AddMarkupContent(337, "\n                                ");
                        builder.OpenElement(338, "button");
                        builder.AddAttribute(339, "class", "rounded-md border border-sky-300 px-2.5 py-1 text-xs text-sky-700 dark:border-sky-900 dark:text-sky-300");
                        // Opens the prefilled draft locally; nothing is sent to the server until
                        // the dialog's create button is pressed.
                        builder.AddAttribute(340, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCreateDsoDialog(candidate)));
                        builder.AddMarkupContent(341, "\n                                    Draft New DSO\n                                ");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The modal is emitted after the page container has closed, as a second top-level
            // element with fixed full-screen positioning, and only while _showCreateDsoDialog is
            // set.
            if (_showCreateDsoDialog)
            {
                builder.OpenElement(342, "div");
                builder.AddAttribute(343, "class", "fixed inset-0 z-50 flex items-center justify-center bg-black/50 p-4");
                builder.OpenElement(344, "div");
                builder.AddAttribute(345, "class", "w-full max-w-3xl rounded-2xl border border-gray-200 bg-white p-5 shadow-2xl dark:border-gray-700 dark:bg-gray-900");
                builder.OpenElement(346, "div");
                builder.AddAttribute(347, "class", "flex items-start justify-between gap-4");
                builder.OpenElement(348, "div");
                builder.AddMarkupContent(349, "<h2 class=\"text-lg font-semibold text-gray-900 dark:text-white\">Create DSO From Community Target</h2>\n                    ");
                builder.OpenElement(350, "p");
                builder.AddAttribute(351, "class", "text-sm text-gray-600 dark:text-gray-400");
                builder.AddMarkupContent(352, "\n                        Drafting a new DSO entry for ");
                builder.OpenElement(353, "span");
                builder.AddAttribute(354, "class", "font-semibold");
                // Name captured when the dialog opened, so it stays correct even if a reload
                // replaces the candidate list meanwhile.
                builder.AddContent(355, _dsoDraftTargetName);
                builder.CloseElement();
                builder.AddMarkupContent(356, ". Saving will create the DSO and link the community target to it.\n                    ");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(357, "\n                ");
                builder.OpenElement(358, "button");
                builder.AddAttribute(359, "class", "rounded-lg border border-gray-300 px-3 py-1.5 text-sm text-gray-700 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-200 dark:hover:bg-gray-800");
                // Close and Cancel both call CloseCreateDsoDialog, which discards the whole draft
                // with no confirmation.
                builder.AddAttribute(360, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateDsoDialog));
                builder.AddMarkupContent(361, "\n                    Close\n                ");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(362, "\n\n            ");

                builder.OpenElement(363, "div");
                builder.AddAttribute(364, "class", "mt-4 grid gap-4 md:grid-cols-2");

                builder.OpenElement(365, "div");
                builder.AddMarkupContent(366, string.Format(LabelMarkup, "Identifier"));
                builder.OpenElement(367, "input");
                builder.AddAttribute(368, "class", InputClasses);
                // Prefilled with the target name; the create button stays disabled while this
                // value is blank.
                builder.AddAttribute(369, "value", BindConverter.FormatValue(_dsoDraft.Identifier));
                builder.AddAttribute(370, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _dsoDraft.Identifier = value!, _dsoDraft.Identifier));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(371, "\n                ");

                builder.OpenElement(372, "div");
                builder.AddMarkupContent(373, string.Format(LabelMarkup, "Constellation"));
                builder.OpenElement(374, "input");
                builder.AddAttribute(375, "class", InputClasses);
                builder.AddAttribute(376, "value", BindConverter.FormatValue(_dsoDraft.Constellation));
                builder.AddAttribute(377, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _dsoDraft.Constellation = value!, _dsoDraft.Constellation));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(378, "\n                ");

                builder.OpenElement(379, "div");
                builder.AddMarkupContent(380, string.Format(LabelMarkup, "Right Ascension (hours)"));
                builder.OpenElement(381, "input");
                builder.AddAttribute(382, "type", "number");
                builder.AddAttribute(383, "step", "0.0001");
                builder.AddAttribute(384, "class", InputClasses);
                // Number inputs format and parse with the invariant culture, which matches the dot
                // decimal separator HTML number inputs always use, so 5.5 round-trips as 5.5
                // whatever the user's locale.
                builder.AddAttribute(385, "value", BindConverter.FormatValue(_dsoDraft.RightAscension, CultureInfo.InvariantCulture));
                // Right ascension and declination bind as non-nullable doubles, so the draft
                // always carries a number for them, while magnitude, distance, sizes and position
                // angle below bind as nullable doubles and can be left without a value.
                builder.AddAttribute(386, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => _dsoDraft.RightAscension = value, _dsoDraft.RightAscension, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(387, "\n                ");

                builder.OpenElement(388, "div");
                builder.AddMarkupContent(389, string.Format(LabelMarkup, "Declination (degrees)"));
                builder.OpenElement(390, "input");
                builder.AddAttribute(391, "type", "number");
                builder.AddAttribute(392, "step", "0.0001");
                builder.AddAttribute(393, "class", InputClasses);
                builder.AddAttribute(394, "value", BindConverter.FormatValue(_dsoDraft.Declination, CultureInfo.InvariantCulture));
                builder.AddAttribute(395, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => _dsoDraft.Declination = value, _dsoDraft.Declination, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(396, "\n                ");

                builder.OpenElement(397, "div");
                builder.AddMarkupContent(398, string.Format(LabelMarkup, "Magnitude V"));
                builder.OpenElement(399, "input");
                builder.AddAttribute(400, "type", "number");
                builder.AddAttribute(401, "step", "0.1");
                builder.AddAttribute(402, "class", InputClasses);
                builder.AddAttribute(403, "value", BindConverter.FormatValue(_dsoDraft.MagnitudeV, CultureInfo.InvariantCulture));
                // Nullable binding: the draft can hold no magnitude, and an unprefilled value from
                // the target stays null until a number is entered.
                builder.AddAttribute(404, "onchange", EventCallback.Factory.CreateBinder(this, (double? value) => _dsoDraft.MagnitudeV = value, _dsoDraft.MagnitudeV, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(405, "\n                ");

                builder.OpenElement(406, "div");
                builder.AddMarkupContent(407, string.Format(LabelMarkup, "Distance (ly)"));
                builder.OpenElement(408, "input");
                builder.AddAttribute(409, "type", "number");
                builder.AddAttribute(410, "step", "1");
                builder.AddAttribute(411, "class", InputClasses);
                builder.AddAttribute(412, "value", BindConverter.FormatValue(_dsoDraft.Distance, CultureInfo.InvariantCulture));
                builder.AddAttribute(413, "onchange", EventCallback.Factory.CreateBinder(this, (double? value) => _dsoDraft.Distance = value, _dsoDraft.Distance, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(414, "\n                ");

                builder.OpenElement(415, "div");
                builder.AddMarkupContent(416, string.Format(LabelMarkup, "Size Max (arcmin)"));
                builder.OpenElement(417, "input");
                builder.AddAttribute(418, "type", "number");
                builder.AddAttribute(419, "step", "0.1");
                builder.AddAttribute(420, "class", InputClasses);
                builder.AddAttribute(421, "value", BindConverter.FormatValue(_dsoDraft.SizeMaxArcmin, CultureInfo.InvariantCulture));
                builder.AddAttribute(422, "onchange", EventCallback.Factory.CreateBinder(this, (double? value) => _dsoDraft.SizeMaxArcmin = value, _dsoDraft.SizeMaxArcmin, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(423, "\n                ");

                builder.OpenElement(424, "div");
                builder.AddMarkupContent(425, string.Format(LabelMarkup, "Size Min (arcmin)"));
                builder.OpenElement(426, "input");
                builder.AddAttribute(427, "type", "number");
                builder.AddAttribute(428, "step", "0.1");
                builder.AddAttribute(429, "class", InputClasses);
                builder.AddAttribute(430, "value", BindConverter.FormatValue(_dsoDraft.SizeMinArcmin, CultureInfo.InvariantCulture));
                builder.AddAttribute(431, "onchange", EventCallback.Factory.CreateBinder(this, (double? value) => _dsoDraft.SizeMinArcmin = value, _dsoDraft.SizeMinArcmin, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(432, "\n                ");

                builder.OpenElement(433, "div");
                builder.AddMarkupContent(434, string.Format(LabelMarkup, "Position Angle"));
                builder.OpenElement(435, "input");
                builder.AddAttribute(436, "type", "number");
                builder.AddAttribute(437, "step", "0.1");
                builder.AddAttribute(438, "class", InputClasses);
                builder.AddAttribute(439, "value", BindConverter.FormatValue(_dsoDraft.PositionAngle, CultureInfo.InvariantCulture));
                // Bound to PositionAngle, which OpenCreateDsoDialog fills from the target's PA
                // value.
                builder.AddAttribute(440, "onchange", EventCallback.Factory.CreateBinder(this, (double? value) => _dsoDraft.PositionAngle = value, _dsoDraft.PositionAngle, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(441, "\n                ");

                builder.OpenElement(442, "div");
                builder.AddMarkupContent(443, string.Format(LabelMarkup, "Alternative Names"));
                builder.OpenElement(444, "input");
                builder.AddAttribute(445, "class", InputClasses);
                builder.AddAttribute(446, "value", BindConverter.FormatValue(_dsoDraft.AlternativeNames));
                // Prefilled with the target name as well, so by default the new entry records that
                // name both as identifier and as an alternative name.
                builder.AddAttribute(447, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _dsoDraft.AlternativeNames = value!, _dsoDraft.AlternativeNames));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(448, "\n\n            ");

                builder.OpenElement(449, "div");
                builder.AddAttribute(450, "class", "mt-4");
                builder.AddMarkupContent(451, "<label class=\"mb-1 block text-xs font-medium text-gray-700 dark:text-gray-300\">Notes</label>\n                ");
                builder.OpenElement(452, "textarea");
                builder.AddAttribute(453, "rows", "4");
                builder.AddAttribute(454, "class", InputClasses);
                builder.AddAttribute(455, "value", BindConverter.FormatValue(_dsoDraft.Notes));
                // Prefilled from BuildDraftNotes with where the draft came from, the target's
                // object type and the curator reason.
                builder.AddAttribute(456, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _dsoDraft.Notes = value!, _dsoDraft.Notes));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(457, "\n\n            ");

                builder.OpenElement(458, "div");
                builder.AddAttribute(459, "class", "mt-5 flex flex-wrap justify-end gap-2");
                builder.OpenElement(460, "button");
                builder.AddAttribute(461, "class", "rounded-lg border border-gray-300 px-3 py-2 text-sm font-medium text-gray-700 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-200 dark:hover:bg-gray-800");
                builder.AddAttribute(462, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCreateDsoDialog));
                builder.AddMarkupContent(463, "\n                    Cancel\n                ");
                builder.CloseElement();
                builder.AddMarkupContent(464, "\n                ");
                builder.OpenElement(465, "button");
                builder.AddAttribute(466, "class", "rounded-lg bg-sky-600 px-3 py-2 text-sm font-medium text-white hover:bg-sky-500 disabled:cursor-not-allowed disabled:opacity-60");
                // Disabled while creating, while the identifier is blank, or when no community
                // target id is held; CreateAndLinkDsoAsync checks the last two conditions again
                // itself.
                builder.AddAttribute(467, "disabled", _isCreatingDso || string.IsNullOrWhiteSpace(_dsoDraft.Identifier) || !_dsoDraftCommunityTargetId.HasValue);
                builder.AddAttribute(468, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAndLinkDsoAsync));
                builder.AddContent(469, _isCreatingDso ? "Creating..." : "Create DSO And Link Target");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Filtered view of the loaded candidates for the selected filter; it is re-evaluated on
        /// each enumeration rather than stored, so it always reflects the current filter.
        /// </summary>
        private IEnumerable<CommunityTargetAdminCurationCandidateDto> DisplayedCurationCandidates =>
            _curationCandidates.Where(MatchesCurrentFilter);

        /// <summary>
        /// Runs the first load when the component initializes; LoadAsync catches its own
        /// exceptions, so a failing service shows in the error banner instead of failing
        /// initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAsync();
        }

        /// <summary>
        /// Reloads every section at once and is the common last step of each moderation action.
        /// _error is cleared first, so a successful reload removes an earlier error; if any request
        /// fails, none of the fields below are assigned and the previous data stays.
        /// </summary>
        private async Task LoadAsync()
        {
            try
            {
                _error = string.Empty;
                // All five requests start before any is awaited, so they run concurrently; the
                // list sizes are capped at 200 for comments, chats and links and 100 for curation
                // candidates by the arguments passed.
                var commentsTask = CommunityTargetService.GetCommentsForModerationAsync(200);
                var messagesTask = CommunityTargetService.GetReportedDirectMessagesForModerationAsync(200);
                var linksTask = CommunityTargetService.GetAstroBinLinksForModerationAsync(200);
                var curationTask = CommunityTargetService.GetAdminCurationCandidatesAsync(100);
                var dsoInfoTask = DsoOfflineService.GetDatabaseInfoAsync();

                // If any task faults, awaiting WhenAll rethrows one of the exceptions into the
                // catch, skipping every assignment below, even for the requests that succeeded.
                await Task.WhenAll(commentsTask, messagesTask, linksTask, curationTask, dsoInfoTask);

                // Each task has already completed here, so these awaits only unwrap results;
                // ToList copies each result into a new list.
                _comments = (await commentsTask).ToList();
                _reportedMessages = (await messagesTask).ToList();
                _astroBinLinks = (await linksTask).ToList();
                _curationCandidates = (await curationTask).ToList();
                _dsoInfo = await dsoInfoTask;
                // Seeds the version box only while it is blank, so Refresh never overwrites text
                // an admin has typed; the first successful load therefore fills it from the server
                // version.
                if (string.IsNullOrWhiteSpace(_publishVersion))
                {
                    _publishVersion = SuggestNextDatabaseVersion(_dsoInfo?.DatabaseVersion);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the stack trace is discarded.
                _error = ex.Message;
            }
        }

        /// <summary>
        /// Sends the comment's existing body back unchanged together with the chosen status, then
        /// reloads so the card reflects the server result.
        /// </summary>
        private async Task ModerateCommentAsync(CommunityTargetCommentDto comment, CommunityTargetCommentStatus status)
        {
            try
            {
                await CommunityTargetService.ModerateCommentAsync(comment.Id, new CommunityTargetCommentModerationDto
                {
                    Body = comment.Body,
                    Status = status
                });

                // The status enum is interpolated by name, so hiding a comment produces a message
                // ending in to Hidden.
                _statusMessage = $"Updated comment from {comment.UserDisplayName} to {status}.";
                // Runs only when the moderation call succeeded; a failed call leaves the lists
                // untouched and shows the error instead.
                await LoadAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// Sends only the new status for the message, then reloads all sections.
        /// </summary>
        private async Task ModerateDirectMessageAsync(CommunityDirectMessageModerationItemDto message, CommunityDirectMessageStatus status)
        {
            try
            {
                await CommunityTargetService.ModerateDirectMessageAsync(message.Id, new CommunityDirectMessageModerationDto
                {
                    Status = status
                });

                // Visible produces the kept message and every other status produces the removed
                // message, because the check compares only against Visible.
                _statusMessage = status == CommunityDirectMessageStatus.Visible
                    ? "Kept chat from " + GetDisplayLabel(message.SenderDisplayName, message.SenderUserName) + " visible."
                    : "Removed chat from " + GetDisplayLabel(message.SenderDisplayName, message.SenderUserName) + ".";
                await LoadAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// Sends the removal flag for the link, then reloads; Keep and Remove differ only in this
        /// flag.
        /// </summary>
        private async Task ModerateAstroBinLinkAsync(CommunityTargetAstroBinLinkDto link, bool isRemoved)
        {
            try
            {
                await CommunityTargetService.ModerateAstroBinLinkAsync(link.Id, new CommunityTargetAstroBinLinkModerationDto
                {
                    IsRemoved = isRemoved
                });

                _statusMessage = isRemoved ? "AstroBin link removed." : "AstroBin link kept.";
                await LoadAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// Links the target to the suggested DSO and sets its state to Linked in one update call.
        /// </summary>
        private async Task AcceptSuggestionAsync(CommunityTargetAdminCurationCandidateDto candidate)
        {
            // The button is rendered only when a suggestion id exists, so this guard matters only
            // for a stale callback; it returns silently without setting any message.
            if (!candidate.SuggestedDeepSkyObjectId.HasValue)
            {
                return;
            }

            try
            {
                // Sends the suggested DeepSkyObjectId together with the Linked state, so both the
                // link and the state change in the same request.
                await CommunityTargetService.UpdateAdminCurationAsync(candidate.Target.Id, new CommunityTargetAdminCurationUpdateDto
                {
                    DeepSkyObjectId = candidate.SuggestedDeepSkyObjectId,
                    LinkedDsoCoverageState = CommunityTargetDsoCoverageState.Linked
                });

                _statusMessage = $"{candidate.Target.Name} linked to {candidate.SuggestedDeepSkyObjectIdentifier}.";
                await LoadAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// Changes only the coverage state of the given target, leaving any DeepSkyObjectId
        /// untouched; the caller supplies the success text, already including the target name.
        /// </summary>
        private async Task MarkCurationAsync(Guid communityTargetId, CommunityTargetDsoCoverageState state, string successMessage)
        {
            try
            {
                // DeepSkyObjectId is left unset and ClearDeepSkyObjectLink is false, so the
                // request carries a state change and no link instruction.
                await CommunityTargetService.UpdateAdminCurationAsync(communityTargetId, new CommunityTargetAdminCurationUpdateDto
                {
                    LinkedDsoCoverageState = state,
                    ClearDeepSkyObjectLink = false
                });

                _statusMessage = successMessage;
                await LoadAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }

        /// <summary>
        /// Prepares the create dialog from a candidate without any server call. The target id and
        /// name are stored separately from the draft so the link step and the dialog heading still
        /// work after the admin edits the identifier.
        /// </summary>
        private void OpenCreateDsoDialog(CommunityTargetAdminCurationCandidateDto candidate)
        {
            _error = string.Empty;
            _dsoDraftCommunityTargetId = candidate.Target.Id;
            _dsoDraftTargetName = candidate.Target.Name;
            // Copies the target's coordinates, constellation, magnitude, distance, sizes and PA
            // into the draft and uses the interaction score as Popularity; Popularity has no input
            // in the dialog, so it is sent exactly as copied here.
            _dsoDraft = new DeepSkyObjectCreateUpdateDto
            {
                Identifier = candidate.Target.Name,
                RightAscension = candidate.Target.RightAscension,
                Declination = candidate.Target.Declination,
                Constellation = candidate.Target.Constellation,
                MagnitudeV = candidate.Target.MagnitudeV,
                Distance = candidate.Target.Distance,
                SizeMaxArcmin = candidate.Target.SizeMaxArcmin,
                SizeMinArcmin = candidate.Target.SizeMinArcmin,
                PositionAngle = candidate.Target.PA,
                Popularity = candidate.InteractionScore,
                AlternativeNames = candidate.Target.Name,
                Notes = BuildDraftNotes(candidate)
            };
            // Set last, after the draft is complete, so the dialog never renders with fields from
            // a previous draft.
            _showCreateDsoDialog = true;
        }

        /// <summary>
        /// Resets every piece of dialog state at once: closes the modal, clears the busy flag and
        /// the target id, and assigns a new empty draft, which leaves the create button disabled
        /// until the dialog is opened again.
        /// </summary>
        private void CloseCreateDsoDialog()
        {
            _showCreateDsoDialog = false;
            _isCreatingDso = false;
            _dsoDraftCommunityTargetId = null;
            _dsoDraftTargetName = string.Empty;
            _dsoDraft = new DeepSkyObjectCreateUpdateDto();
        }

        /// <summary>
        /// Creates the DSO, then links the stored community target to it with the Linked state,
        /// then closes the dialog and reloads. Any failure lands in _error with the dialog still
        /// open and the draft intact.
        /// </summary>
        private async Task CreateAndLinkDsoAsync()
        {
            // Same conditions that disable the create button, checked again so the method never
            // sends a request without a target id or an identifier.
            if (!_dsoDraftCommunityTargetId.HasValue || string.IsNullOrWhiteSpace(_dsoDraft.Identifier))
            {
                return;
            }

            try
            {
                _isCreatingDso = true;
                _error = string.Empty;

                // The draft object is sent as it stands, with whatever the admin edited in the
                // dialog.
                var created = await DsoService.CreateDeepSkyObjectAsync(_dsoDraft);

                // A null result is turned into an exception so it follows the same catch path as a
                // service failure and the link step is skipped.
                if (created is null)
                {
                    throw new InvalidOperationException("The DSO was not created.");
                }

                // Links using the id returned by the create call and the target id captured when
                // the dialog opened; if this call throws, the new DSO already exists but the
                // target stays unlinked.
                await CommunityTargetService.UpdateAdminCurationAsync(_dsoDraftCommunityTargetId.Value, new CommunityTargetAdminCurationUpdateDto
                {
                    DeepSkyObjectId = created.Id,
                    LinkedDsoCoverageState = CommunityTargetDsoCoverageState.Linked
                });

                // The message is built before CloseCreateDsoDialog clears the target name it
                // reads.
                _statusMessage = $"Created {created.Identifier} and linked it to {_dsoDraftTargetName}. Publish a new DSO DB version when you are ready for clients to pick it up.";
                // Closing happens before the reload, so the dialog is gone even if the reload then
                // fails and shows an error.
                CloseCreateDsoDialog();
                await LoadAsync();
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
            finally
            {
                // Resets the busy flag on both paths so a failed attempt re-enables the create
                // button.
                _isCreatingDso = false;
            }
        }

        /// <summary>
        /// Publishes the static database under the typed version, reloads the page data, then
        /// proposes the next version. A blank version is rejected with a message before any request
        /// is made.
        /// </summary>
        private async Task PublishStaticDatabaseAsync()
        {
            if (string.IsNullOrWhiteSpace(_publishVersion))
            {
                _error = "A release version is required before publishing the DSO database.";
                return;
            }

            try
            {
                // Set before the first await, so any render while the request is pending shows the
                // disabled Publishing... button.
                _isPublishing = true;
                _error = string.Empty;
                var result = await DsoOfflineService.PublishStaticDatabaseAsync(new DsoStaticPublishRequestDto
                {
                    DatabaseVersion = _publishVersion
                });

                // A null result still counts as success with a generic message; otherwise the
                // version and object count come from the result, formatted with group separators,
                // for example 12345 objects as 12,345.
                _statusMessage = result is null
                    ? "DSO database publish completed."
                    : $"Published DSO DB version {result.DatabaseVersion} with {result.ObjectCount:N0} objects.";

                // The reload runs first so the fallback below can use the refreshed server
                // version; LoadAsync does not reseed _publishVersion itself here because the box
                // is still non-blank.
                await LoadAsync();
                // Prefers the version the server reports as published, then the reloaded server
                // version. For example a published 1.4.0 makes the box read 1.4.1.
                _publishVersion = SuggestNextDatabaseVersion(result?.DatabaseVersion ?? _dsoInfo?.DatabaseVersion);
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
            finally
            {
                _isPublishing = false;
            }
        }

        /// <summary>
        /// Predicate behind DisplayedCurationCandidates. Each filter except All matches exactly one
        /// coverage state, so LikelyCatalogCovered targets appear only under All; the default arm
        /// is reached only by an enum value this switch does not name.
        /// </summary>
        private bool MatchesCurrentFilter(CommunityTargetAdminCurationCandidateDto candidate)
        {
            return _curationFilter switch
            {
                AdminCurationFilter.All => true,
                AdminCurationFilter.Pending => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.Pending,
                AdminCurationFilter.Linked => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.Linked,
                AdminCurationFilter.NeedsCatalogEntry => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.NeedsCatalogEntry,
                AdminCurationFilter.NoMatch => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.NoMatch,
                _ => true
            };
        }

        /// <summary>
        /// Counts how many loaded candidates each filter would show, using the same state mapping
        /// as MatchesCurrentFilter. Its default arm returns false where that method returns true,
        /// but every declared filter value has its own arm, so the two agree for all defined
        /// filters.
        /// </summary>
        private int GetFilterCount(AdminCurationFilter filter)
        {
            return _curationCandidates.Count(candidate => filter switch
            {
                AdminCurationFilter.All => true,
                AdminCurationFilter.Pending => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.Pending,
                AdminCurationFilter.Linked => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.Linked,
                AdminCurationFilter.NeedsCatalogEntry => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.NeedsCatalogEntry,
                AdminCurationFilter.NoMatch => candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.NoMatch,
                _ => false
            });
        }

        /// <summary>
        /// The selected filter renders as a filled pill and the others as outlined pills, so the
        /// highlight moves as soon as _curationFilter changes.
        /// </summary>
        private string GetFilterButtonClasses(AdminCurationFilter filter)
        {
            return _curationFilter == filter
                ? "rounded-full bg-sky-600 px-3 py-1.5 text-xs font-medium text-white"
                : "rounded-full border border-gray-300 px-3 py-1.5 text-xs font-medium text-gray-600 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-300 dark:hover:bg-gray-800";
        }

        /// <summary>
        /// Display captions for the filter buttons; any value without an arm shows its enum name.
        /// </summary>
        private static string GetFilterLabel(AdminCurationFilter filter)
        {
            return filter switch
            {
                AdminCurationFilter.All => "All",
                AdminCurationFilter.Pending => "Pending",
                AdminCurationFilter.Linked => "Linked",
                AdminCurationFilter.NeedsCatalogEntry => "Needs New DSO",
                AdminCurationFilter.NoMatch => "No Match",
                _ => filter.ToString()
            };
        }

        /// <summary>
        /// A target counts as linked if its state is Linked or it already has a DeepSkyObjectId, so
        /// a target with an id but another state still hides the marking and draft buttons.
        /// </summary>
        private static bool IsLinked(CommunityTargetAdminCurationCandidateDto candidate)
        {
            return candidate.Target.LinkedDsoCoverageState == CommunityTargetDsoCoverageState.Linked
                || candidate.Target.DeepSkyObjectId.HasValue;
        }

        /// <summary>
        /// True when a suggestion exists and differs from the current link; an unlinked target with
        /// a suggestion gives null compared with a value, which is unequal, so the button shows,
        /// while a target already linked to the suggested DSO gives equal ids and hides it.
        /// </summary>
        private static bool CanAcceptSuggestion(CommunityTargetAdminCurationCandidateDto candidate)
        {
            return candidate.SuggestedDeepSkyObjectId.HasValue &&
                   candidate.Target.DeepSkyObjectId != candidate.SuggestedDeepSkyObjectId;
        }

        /// <summary>
        /// Badge captions; Pending and any state without an arm fall through to Pending Review.
        /// </summary>
        private static string GetStateLabel(CommunityTargetDsoCoverageState state)
        {
            return state switch
            {
                CommunityTargetDsoCoverageState.Linked => "Linked",
                CommunityTargetDsoCoverageState.LikelyCatalogCovered => "Likely Catalog-Covered",
                CommunityTargetDsoCoverageState.NoMatch => "No Catalog Match",
                CommunityTargetDsoCoverageState.NeedsCatalogEntry => "Needs New DSO",
                _ => "Pending Review"
            };
        }

        /// <summary>
        /// Explanatory sentence under each candidate; the default covers Pending and any state
        /// without an arm.
        /// </summary>
        private static string GetStateHelp(CommunityTargetDsoCoverageState state)
        {
            return state switch
            {
                CommunityTargetDsoCoverageState.Linked => "This community target is already linked to a catalog DSO.",
                CommunityTargetDsoCoverageState.LikelyCatalogCovered => "Marked as probably already covered by the DSO catalog, but not yet linked to a specific record.",
                CommunityTargetDsoCoverageState.NoMatch => "Marked as not needing DSO catalog coverage. It can stay community-only.",
                CommunityTargetDsoCoverageState.NeedsCatalogEntry => "Marked as a real DSO that still needs a catalog entry before it can be linked.",
                _ => "Still waiting for an admin curation decision."
            };
        }

        /// <summary>
        /// Badge colours per coverage state, matching GetStateLabel: emerald linked, amber likely,
        /// gray no match, violet needs entry, sky for the rest.
        /// </summary>
        private static string GetStateBadgeClasses(CommunityTargetDsoCoverageState state)
        {
            return state switch
            {
                CommunityTargetDsoCoverageState.Linked => "rounded-full bg-emerald-50 px-2.5 py-1 text-emerald-700 dark:bg-emerald-950/40 dark:text-emerald-300",
                CommunityTargetDsoCoverageState.LikelyCatalogCovered => "rounded-full bg-amber-50 px-2.5 py-1 text-amber-700 dark:bg-amber-950/40 dark:text-amber-300",
                CommunityTargetDsoCoverageState.NoMatch => "rounded-full bg-gray-100 px-2.5 py-1 text-gray-700 dark:bg-gray-800 dark:text-gray-300",
                CommunityTargetDsoCoverageState.NeedsCatalogEntry => "rounded-full bg-violet-50 px-2.5 py-1 text-violet-700 dark:bg-violet-950/40 dark:text-violet-300",
                _ => "rounded-full bg-sky-50 px-2.5 py-1 text-sky-700 dark:bg-sky-950/40 dark:text-sky-300"
            };
        }

        /// <summary>
        /// Builds the prefilled notes as sentences joined by single spaces. For a target named Foo
        /// of type Nebula with reason close pair, the result is: Created from community target
        /// moderation for 'Foo'. Original target object type: Nebula. Curator context: close pair
        /// </summary>
        private static string BuildDraftNotes(CommunityTargetAdminCurationCandidateDto candidate)
        {
            var notes = new List<string>
            {
                $"Created from community target moderation for '{candidate.Target.Name}'."
            };

            if (!string.IsNullOrWhiteSpace(candidate.Target.ObjectType))
            {
                notes.Add($"Original target object type: {candidate.Target.ObjectType}.");
            }

            if (!string.IsNullOrWhiteSpace(candidate.SuggestedReason))
            {
                // No period is appended after the reason, so the notes end with the reason text
                // exactly as supplied.
                notes.Add($"Curator context: {candidate.SuggestedReason}");
            }

            return string.Join(" ", notes);
        }

        /// <summary>
        /// Proposes the next release version by incrementing the last numeric dot segment before
        /// the first dash and keeping everything from that dash on. For example 1.2-rc-1 splits
        /// into prefix 1.2 and suffix -rc-1 and becomes 1.3-rc-1.
        /// </summary>
        private static string SuggestNextDatabaseVersion(string? currentVersion)
        {
            if (string.IsNullOrWhiteSpace(currentVersion))
            {
                // With no current version, a UTC timestamp in yyyyMMddHHmm form after a generated-
                // prefix is proposed instead.
                return $"generated-{DateTime.UtcNow:yyyyMMddHHmm}";
            }

            // Only the first dash splits the version, so later dashes stay in the suffix; a
            // version starting with a dash has an empty prefix and goes to the fallback below.
            var dashIndex = currentVersion.IndexOf('-', StringComparison.Ordinal);
            var prefix = dashIndex >= 0 ? currentVersion[..dashIndex] : currentVersion;
            var suffix = dashIndex >= 0 ? currentVersion[dashIndex..] : string.Empty;
            // Empty segments are dropped, so 1..2 splits into 1 and 2 and comes back as 1.3 with
            // the double dot collapsed.
            var parts = prefix.Split('.', StringSplitOptions.RemoveEmptyEntries);

            // The last segment must parse as an int; 1.2.x, v2, or a segment too large for int
            // such as 9999999999 all fail here and take the fallback.
            if (parts.Length > 0 && int.TryParse(parts[^1], out var lastNumber))
            {
                parts[^1] = (lastNumber + 1).ToString();
                return string.Join('.', parts) + suffix;
            }

            // Fallback keeps the whole current version and appends -rev- with a UTC timestamp, so
            // v2 becomes v2- rev- followed by yyyyMMddHHmm digits, without the spaces.
            return $"{currentVersion}-rev-{DateTime.UtcNow:yyyyMMddHHmm}";
        }

        /// <summary>
        /// Formats a date as year-month-day and hours:minutes followed by a literal UTC label; the
        /// label is fixed text and the value itself is not converted.
        /// </summary>
        private static string FormatDate(DateTime? value)
        {
            return value.HasValue ? value.Value.ToString("yyyy-MM-dd HH:mm 'UTC'") : "Unknown";
        }

        /// <summary>
        /// Picks the first non-blank of display name and user name, and Unknown user when both are
        /// null, empty or whitespace.
        /// </summary>
        private static string GetDisplayLabel(string? displayName, string? userName)
        {
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }

            return string.IsNullOrWhiteSpace(userName) ? "Unknown user" : userName;
        }

        /// <summary>
        /// Badge colours for direct message status: emerald visible, red removed, amber hidden,
        /// gray draft, sky for any other value.
        /// </summary>
        private static string GetMessageStatusBadgeClasses(CommunityDirectMessageStatus status)
        {
            return status switch
            {
                CommunityDirectMessageStatus.Visible => "rounded-full bg-emerald-50 px-2.5 py-1 text-emerald-700 dark:bg-emerald-950/40 dark:text-emerald-300",
                CommunityDirectMessageStatus.Removed => "rounded-full bg-red-50 px-2.5 py-1 text-red-700 dark:bg-red-950/40 dark:text-red-300",
                CommunityDirectMessageStatus.Hidden => "rounded-full bg-amber-50 px-2.5 py-1 text-amber-700 dark:bg-amber-950/40 dark:text-amber-300",
                CommunityDirectMessageStatus.Draft => "rounded-full bg-gray-100 px-2.5 py-1 text-gray-700 dark:bg-gray-800 dark:text-gray-300",
                _ => "rounded-full bg-sky-50 px-2.5 py-1 text-sky-700 dark:bg-sky-950/40 dark:text-sky-300"
            };
        }

        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

        /// <summary>
        /// Filter choices for the curation list; their declared order sets the button order, and
        /// Pending, as the first member, is also the default value. LikelyCatalogCovered has no
        /// member here, so those targets are only reachable through All.
        /// </summary>
        private enum AdminCurationFilter
        {
            Pending,
            NeedsCatalogEntry,
            Linked,
            NoMatch,
            All
        }
    }
}
