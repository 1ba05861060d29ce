/*
 * Renders a toolbar that appears on hover and lets a card be shown or hidden, moved up or down,
 * moved between visible columns, and widened or narrowed. Each button passes the card's CardId to
 * the matching parent EventCallback. The parent owns the layout state and re-renders this
 * component with new parameters. The left and right buttons are rendered only when the current
 * column has a neighbour in VisibleColumns. The width buttons are disabled at spans 1 and 6, and
 * the style block is emitted after the toolbar on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazor.UI.RCL.Services;
using Syncfusion.Blazor.Buttons;
using Microsoft.Extensions.Localization;


namespace Blazor.UI.RCL.Components.Library.Cards;

public class CardReorderControls : ApplicationComponentBase
{
    private const string SmallButtonCss = "am-action-btn am-action-btn--icon-sm";
    /// <summary>
    /// A vertical separator written as raw markup between button groups.
    /// </summary>
    private const string DividerMarkup = "<div class=\"am-card-layout-controls__divider\"></div>";

    /// <summary>
    /// Styles the panel and divider, with dark variants that apply when an ancestor carries the
    /// dark class.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .am-card-layout-controls {
                display: flex;
                align-items: center;
                gap: 0.35rem;
                padding: 0.35rem 0.45rem;
                border: 1px solid rgba(148, 163, 184, 0.28);
                border-radius: 0.95rem;
                background: rgba(255, 255, 255, 0.9);
                box-shadow: 0 10px 24px rgba(15, 23, 42, 0.12);
                backdrop-filter: blur(14px);
            }

            .am-card-layout-controls__divider {
                width: 1px;
                height: 1.4rem;
                background: rgba(148, 163, 184, 0.35);
            }

            .dark .am-card-layout-controls {
                border-color: rgba(71, 85, 105, 0.62);
                background: rgba(15, 23, 42, 0.92);
                box-shadow: 0 14px 28px rgba(2, 6, 23, 0.35);
            }

            .dark .am-card-layout-controls__divider {
                background: rgba(71, 85, 105, 0.7);
            }
        </style>
        """;

    [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;

    [Parameter] public string CardId { get; set; } = string.Empty;
    [Parameter] public int CurrentColumn { get; set; }
    [Parameter] public int CurrentColumnSpan { get; set; } = 1;
    [Parameter] public bool IsVisible { get; set; } = true;
    /// <summary>
    /// Order matters, because moves are judged by CurrentColumn's position in this list and not by
    /// numeric adjacency. For example, with [1, 3] and CurrentColumn 3 the index is 1, so only the
    /// left button appears.
    /// </summary>
    [Parameter] public List<int> VisibleColumns { get; set; } = new();
    [Parameter] public EventCallback<string> OnMoveUp { get; set; }
    [Parameter] public EventCallback<string> OnMoveDown { get; set; }
    [Parameter] public EventCallback<string> OnMoveLeft { get; set; }
    [Parameter] public EventCallback<string> OnMoveRight { get; set; }
    [Parameter] public EventCallback<string> OnToggleColumn { get; set; }
    [Parameter] public EventCallback<string> OnToggleVisibility { get; set; }
    [Parameter] public EventCallback<string> OnIncreaseSpan { get; set; }
    [Parameter] public EventCallback<string> OnDecreaseSpan { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Hidden by opacity-0 until an ancestor with the group class is hovered, while still
        // taking clicks and space.
        builder.AddAttribute(1, "class", "absolute top-2 right-2 z-10 opacity-0 group-hover:opacity-100 transition-opacity duration-200");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "am-card-layout-controls");

        AddIconButton(builder, 4, OnToggleVisibility, "am-action-btn am-action-btn--icon-sm am-action-btn--primary",
            GetToggleVisibilityIconCss(), IsVisible ? localizer["Hide"] : localizer["Show"]);
        builder.AddMarkupContent(5, DividerMarkup);

        AddIconButton(builder, 6, OnMoveUp, SmallButtonCss, "e-icons e-chevron-up", localizer["MoveUp"]);
        AddIconButton(builder, 7, OnMoveDown, SmallButtonCss, "e-icons e-chevron-down", localizer["MoveDown"]);
        builder.AddMarkupContent(8, DividerMarkup);

        // Sequence numbers stay fixed even when a button is skipped, so the diff still matches the
        // buttons that remain across renders.
        if (CanMoveLeft())
        {
            AddIconButton(builder, 9, OnMoveLeft, SmallButtonCss, "e-icons e-chevron-left", localizer["MoveLeft"]);
        }

        if (CanMoveRight())
        {
            AddIconButton(builder, 10, OnMoveRight, SmallButtonCss, "e-icons e-chevron-right", localizer["MoveRight"]);
        }

        builder.AddMarkupContent(11, DividerMarkup);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "flex items-center gap-1 px-1");
        builder.AddMarkupContent(14, "<span class=\"text-[11px] font-semibold uppercase tracking-wide text-slate-500 dark:text-slate-400\">Width</span>");
        // Decrease is disabled at span 1 or less and increase at 6 or more, which keeps span
        // changes from this toolbar within 1 to 6.
        AddIconButton(builder, 15, OnDecreaseSpan, SmallButtonCss, "e-icons e-circle-remove", "Decrease width", CurrentColumnSpan <= 1);
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "w-5 text-center text-xs font-semibold text-slate-700 dark:text-slate-200");
        builder.AddContent(18, CurrentColumnSpan);
        builder.CloseElement();
        AddIconButton(builder, 19, OnIncreaseSpan, SmallButtonCss, "e-icons e-plus", "Increase width", CurrentColumnSpan >= 6);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(20, StyleMarkup);
    }

    /// <summary>
    /// Wraps each button in a region so its inner sequence numbers 0 to 6 are scoped per call and
    /// can't clash with the outer sequence or other buttons. Disabled is passed only when given, so
    /// the other buttons keep SfButton's own default.
    /// </summary>
    private void AddIconButton(RenderTreeBuilder builder, int sequence, EventCallback<string> callback, string cssClass, string iconCss, string title, bool? disabled = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        // The handler is bound to this component and reads CardId when clicked, so the parent
        // receives the id current at that moment.
        builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => callback.InvokeAsync(CardId)));
        builder.AddComponentParameter(2, "CssClass", cssClass);
        builder.AddComponentParameter(3, "IconCss", iconCss);
        builder.AddComponentParameter(4, "IsPrimary", false);
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(5, "Disabled", disabled.Value);
        }
        builder.AddComponentParameter(6, "title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows a right chevron for columns 1, 2 and any unknown value, and a left chevron for column
    /// 3, where the cycle wraps back.
    /// </summary>
    private string GetToggleColumnIconCss() => CurrentColumn switch
    {
        1 => "e-icons e-chevron-right",
        2 => "e-icons e-chevron-right",
        3 => "e-icons e-chevron-left",
        _ => "e-icons e-chevron-right"
    };

    /// <summary>
    /// Titles follow the cycle 1→2, 2→3, 3→1, and any other column falls back to the MoveRight
    /// text.
    /// </summary>
    private string GetColumnToggleTitle() => CurrentColumn switch
    {
        1 => localizer["MoveToColumn2"],
        2 => localizer["MoveToColumn3"],
        3 => localizer["MoveToColumn1"],
        _ => localizer["MoveRight"]
    };

    /// <summary>
    /// Shows the open eye while the card is visible and the slashed eye while it is hidden.
    /// </summary>
    private string GetToggleVisibilityIconCss() => $"e-icons {(IsVisible ? "e-eye" : "e-eye-slash")}";

    /// <summary>
    /// IndexOf returns -1 when CurrentColumn is absent, so a missing column or an empty list hides
    /// the left button.
    /// </summary>
    private bool CanMoveLeft() => VisibleColumns.IndexOf(CurrentColumn) > 0;

    private bool CanMoveRight()
    {
        var index = VisibleColumns.IndexOf(CurrentColumn);
        // Requires a following entry. For example, with [1, 2, 3] and column 3 the index 2 is not
        // below 2, so the right button is hidden.
        return index >= 0 && index < VisibleColumns.Count - 1;
    }
}
