/*
 * Lays out a preview area with optional header and summary slots, followed by exactly one body.
 * The body is chosen in priority order: the caller's PreviewContent, a loading message, an
 * ImagePreview component for a file path, an inline JPEG from base64 text, or an empty
 * placeholder. Nearly all parameters pass unchanged into ImagePreview. That component is keyed
 * with a string built from the main source, the compare source and two layout flags. When that
 * string changes, Blazor discards the old ImagePreview instance and creates a new one instead of
 * updating it.
 */
using System;
using Blazor.Model.AImage;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using System.Collections.Generic;
using System.Globalization;

namespace Blazor.UI.RCL.Components.Pages.AImage;

public class ImageReviewPreviewStage : ApplicationComponentBase
{
    [Parameter] public string FilePath { get; set; }
    [Parameter] public Guid? TargetId { get; set; }
    [Parameter] public string FallbackPreviewBase64 { get; set; }
    [Parameter] public string FallbackMessage { get; set; }
    [Parameter] public string AltText { get; set; } = "Image preview";
    [Parameter] public bool CompactLayout { get; set; }
    /// <summary>
    /// Raw pixel data counts as present only when the array is non-empty and both dimensions are
    /// positive (see HasSuppliedRawPixelData).
    /// </summary>
    [Parameter] public ushort[] SourceRawPixelData { get; set; }
    [Parameter] public int SourceRawPixelWidth { get; set; }
    [Parameter] public int SourceRawPixelHeight { get; set; }
    /// <summary>
    /// When set, SourceIdentity replaces the size-based description in the component key. A caller
    /// that swaps pixel arrays of equal size should change it so the preview is rebuilt.
    /// </summary>
    [Parameter] public string SourceIdentity { get; set; }
    [Parameter] public string ImageSourceOverride { get; set; }
    /// <summary>
    /// Used in the key instead of ImageSourceOverride when the override is in effect. Without it,
    /// only the override string's length enters the key.
    /// </summary>
    [Parameter] public string ImageSourceOverrideIdentity { get; set; }
    [Parameter] public bool PreserveViewportOnImageSourceOverrideChange { get; set; } = true;
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public string LoadingText { get; set; } = "Loading preview...";
    [Parameter] public RenderFragment TopbarActionsPrefix { get; set; }
    /// <summary>
    /// The compare set follows the same rules as the main raw source, checked by
    /// HasCompareSuppliedRawPixelData.
    /// </summary>
    [Parameter] public ushort[] CompareSourceRawPixelData { get; set; }
    [Parameter] public int CompareSourceRawPixelWidth { get; set; }
    [Parameter] public int CompareSourceRawPixelHeight { get; set; }
    [Parameter] public string CompareSourceIdentity { get; set; }
    [Parameter] public string CompareLabel { get; set; }
    [Parameter] public IReadOnlyList<StarInfo> DetectedStars { get; set; }
    [Parameter] public int? DetectedStarsSourceWidth { get; set; }
    [Parameter] public int? DetectedStarsSourceHeight { get; set; }
    [Parameter] public EventCallback<ImagePreviewInspectRequest> OnInspectRequested { get; set; }
    /// <summary>
    /// When supplied, this fragment replaces the whole body chain, including the loading text and
    /// ImagePreview.
    /// </summary>
    [Parameter] public RenderFragment PreviewContent { get; set; }
    [Parameter] public RenderFragment HeaderPrimaryContent { get; set; }
    [Parameter] public RenderFragment HeaderActions { get; set; }
    [Parameter] public RenderFragment SummaryContent { get; set; }
    [Parameter] public string SummaryCssClass { get; set; } = "mt-2 flex flex-wrap items-center gap-2";
    [Parameter] public string EmptyText { get; set; } = "No local preview available for this image yet.";
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; }
    [Parameter] public bool EnableQuickInspect { get; set; } = true;

    private string PreviewComponentKey
    {
        get
        {
            // Precedence is raw data, then the file path when ImageSourceOverride is blank, then
            // the override. FilePath therefore affects the key only when neither raw data nor an
            // override applies.
            var sourceKey = HasSuppliedRawPixelData()
                ? $"raw:{SourceIdentity ?? $"{SourceRawPixelWidth}x{SourceRawPixelHeight}:{SourceRawPixelData.Length}"}"
                : string.IsNullOrWhiteSpace(ImageSourceOverride)
                    ? $"file:{FilePath}"
                    : $"override:{ImageSourceOverrideIdentity ?? ImageSourceOverride.Length.ToString(CultureInfo.InvariantCulture)}";

            // Without valid compare data the segment is the constant "compare:none", so removing
            // compare data also changes the key.
            var compareKey = HasCompareSuppliedRawPixelData()
                ? $"compare:{CompareSourceIdentity ?? $"{CompareSourceRawPixelWidth}x{CompareSourceRawPixelHeight}:{CompareSourceRawPixelData.Length}"}"
                : "compare:none";

            // CompactLayout and EnableQuickInspect are in the key, so toggling either one rebuilds
            // the preview rather than passing it new parameters.
            return $"{sourceKey}|{compareKey}|compact:{CompactLayout}|quick:{EnableQuickInspect}";
        }
    }

    /// <summary>
    /// All four checks must pass. A zero width or height, or an empty array, counts as "no raw
    /// data", and the key then falls back to the file or override form.
    /// </summary>
    private bool HasSuppliedRawPixelData()
    {
        return SourceRawPixelData != null
            && SourceRawPixelData.Length > 0
            && SourceRawPixelWidth > 0
            && SourceRawPixelHeight > 0;
    }

    /// <summary>
    /// Same four-part test as the main source, applied to the compare set.
    /// </summary>
    private bool HasCompareSuppliedRawPixelData()
    {
        return CompareSourceRawPixelData != null
            && CompareSourceRawPixelData.Length > 0
            && CompareSourceRawPixelWidth > 0
            && CompareSourceRawPixelHeight > 0;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "image-import-preview-stage rounded-[24px] border border-slate-200/80 bg-white p-3 dark:border-slate-700/70 dark:bg-slate-900");

        // The header wrapper appears only if at least one slot is set, and each slot gets its own
        // div.
        if (HeaderPrimaryContent != null || HeaderActions != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-3 flex flex-col gap-3 xl:flex-row xl:items-start xl:justify-between");
            if (HeaderPrimaryContent != null)
            {
                builder.OpenElement(4, "div");
                builder.AddContent(5, HeaderPrimaryContent);
                builder.CloseElement();
            }
            if (HeaderActions != null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "flex flex-wrap items-center gap-2");
                builder.AddContent(8, HeaderActions);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (SummaryContent != null)
        {
            builder.OpenElement(9, "div");
            // SummaryCssClass replaces the whole class string, so a custom value must include any
            // spacing it still wants.
            builder.AddAttribute(10, "class", SummaryCssClass);
            builder.AddContent(11, SummaryContent);
            builder.CloseElement();
        }

        // PreviewContent wins even while IsLoading is true. The loading text shows only when no
        // custom content is given.
        if (PreviewContent != null)
        {
            builder.AddContent(12, PreviewContent);
        }
        else if (IsLoading)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex min-h-[26rem] items-center justify-center rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-6 text-sm text-slate-500 dark:border-slate-700/70 dark:bg-slate-950/60 dark:text-slate-300");
            builder.AddContent(15, LoadingText);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(FilePath))
        {
            builder.OpenComponent<ImagePreview>(16);
            builder.AddComponentParameter(17, "FilePath", FilePath);
            builder.AddComponentParameter(18, "TargetId", TargetId);
            builder.AddComponentParameter(19, "HideHeading", true);
            builder.AddComponentParameter(20, "FlatShell", true);
            builder.AddComponentParameter(21, "CompactLayout", CompactLayout);
            builder.AddComponentParameter(22, "EnableQuickInspect", EnableQuickInspect);
            builder.AddComponentParameter(23, "SourceRawPixelData", SourceRawPixelData);
            builder.AddComponentParameter(24, "SourceRawPixelWidth", SourceRawPixelWidth);
            builder.AddComponentParameter(25, "SourceRawPixelHeight", SourceRawPixelHeight);
            builder.AddComponentParameter(26, "SourceIdentity", SourceIdentity);
            builder.AddComponentParameter(27, "ImageSourceOverride", ImageSourceOverride);
            builder.AddComponentParameter(28, "ImageSourceOverrideIdentity", ImageSourceOverrideIdentity);
            builder.AddComponentParameter(29, "PreserveViewportOnImageSourceOverrideChange", PreserveViewportOnImageSourceOverrideChange);
            builder.AddComponentParameter(30, "TopbarActionsPrefix", TopbarActionsPrefix);
            builder.AddComponentParameter(31, "CompareSourceRawPixelData", CompareSourceRawPixelData);
            builder.AddComponentParameter(32, "CompareSourceRawPixelWidth", CompareSourceRawPixelWidth);
            builder.AddComponentParameter(33, "CompareSourceRawPixelHeight", CompareSourceRawPixelHeight);
            builder.AddComponentParameter(34, "CompareSourceIdentity", CompareSourceIdentity);
            builder.AddComponentParameter(35, "CompareLabel", CompareLabel);
            builder.AddComponentParameter(36, "DetectedStars", DetectedStars);
            builder.AddComponentParameter(37, "DetectedStarsSourceWidth", DetectedStarsSourceWidth);
            builder.AddComponentParameter(38, "DetectedStarsSourceHeight", DetectedStarsSourceHeight);
            // OnInspectRequested is re-wrapped with this component as receiver, and each
            // ImagePreviewInspectRequest passes through unchanged.
            builder.AddComponentParameter(39, "OnInspectRequested", EventCallback.Factory.Create<ImagePreviewInspectRequest>(this, OnInspectRequested));
            // SetKey must sit between OpenComponent and CloseComponent. It attaches
            // PreviewComponentKey so that a changed key replaces the component instance.
            builder.SetKey(PreviewComponentKey);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(FallbackPreviewBase64))
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "flex min-h-[26rem] flex-col items-center justify-center gap-3 rounded-[22px] border border-slate-200/80 bg-slate-50/80 px-4 py-4 dark:border-slate-700/70 dark:bg-slate-950/60");
            builder.OpenElement(42, "img");
            // The data URI always declares image/jpeg, so FallbackPreviewBase64 must be bare
            // base64 JPEG bytes with no "data:" prefix of its own.
            builder.AddAttribute(43, "src", "data:image/jpeg;base64," + FallbackPreviewBase64);
            builder.AddAttribute(44, "alt", AltText);
            builder.AddAttribute(45, "class", "image-library-inline-detail__fallback-preview");
            builder.CloseElement();
            // FallbackMessage is shown only together with the fallback image. It has no effect in
            // any other branch.
            if (!string.IsNullOrWhiteSpace(FallbackMessage))
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "text-center text-sm text-slate-500 dark:text-slate-300");
                builder.AddContent(48, FallbackMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Reached when there is no custom content, no loading state, no file path and no
            // fallback image.
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "image-library-inline-detail__empty-preview");
            builder.AddContent(51, EmptyText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
