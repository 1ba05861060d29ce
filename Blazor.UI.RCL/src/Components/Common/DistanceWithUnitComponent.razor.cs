/*
 * Shows a distance as a numeric box and a unit drop-down, keeps the bound Value in light years,
 * and displays it in the selected Unit. The getter of NumericValue converts the stored light years
 * into the chosen unit for the box. Its setter converts typed input back to light years before
 * raising ValueChanged. Changing the unit through SelectedUnit raises UnitChanged and re-renders,
 * so the same stored distance is shown again in the new unit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Shared.Model.ViewModel;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.Services;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using System.Linq.Expressions;

namespace Blazor.UI.RCL.Components.Common;

public class DistanceWithUnitComponent : ApplicationComponentBase
{
    [Inject] private IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; } = default!;
    /// <summary>
    /// Options for the drop-down: Text is the label shown, and Value is the enum bound to
    /// SelectedUnit.
    /// </summary>
    private List<DistanceUnitOption> unitOptions = new()
    {
        new DistanceUnitOption { Value = DistanceUnit.LightYear, Text = "ly" },
        new DistanceUnitOption { Value = DistanceUnit.KiloLightYear, Text = "kly" },
        new DistanceUnitOption { Value = DistanceUnit.MegalightYear, Text = "Mly" }
    };

    /// <summary>
    /// Held in light years whatever Unit is; the conversions below rely on this.
    /// </summary>
    [Parameter]
    public double? Value { get; set; }

    [Parameter]
    public EventCallback<double?> ValueChanged { get; set; }

    /// <summary>
    /// Only changes how Value is displayed and how typed numbers are read, never the stored scale.
    /// </summary>
    [Parameter]
    public DistanceUnit Unit { get; set; }

    [Parameter]
    public EventCallback<DistanceUnit> UnitChanged { get; set; }

    private double? NumericValue
    {
        get
        {
            // Example: Value 2500 with Unit KiloLightYear shows 2.5; in light years the value is
            // returned unrounded.
            if (Value.HasValue && Unit != DistanceUnit.LightYear)
            {
                return Math.Round(ConvertFromLightYears(Value.Value, Unit), 4);
            }

            return Value;
        }
        set
        {
            // Example: typing 3 with Unit MegalightYear stores 3,000,000 light years; clearing the
            // box stores null.
            double? normalizedValue = value.HasValue
                ? ConvertToLightYears(value.Value, Unit)
                : null;

            // Re-entering the same distance raises no ValueChanged; assigning Value here lets the
            // next render show the new number without waiting for the parent to pass it back.
            if (Value != normalizedValue)
            {
                Value = normalizedValue;
                // The returned task is discarded, so the setter does not wait for the parent's
                // handler.
                _ = ValueChanged.InvokeAsync(normalizedValue);
            }
        }
    }

    private DistanceUnit SelectedUnit
    {
        get => Unit;
        set
        {
            if (Unit != value)
            {
                Unit = value;
                _ = UnitChanged.InvokeAsync(value);
                // NumericValue depends on Unit, so a re-render is needed for the box to show the
                // stored distance converted to the new unit.
                StateHasChanged();
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col sm:flex-row sm:items-center gap-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "min-w-0 flex-1");
        builder.OpenComponent<SfNumericTextBox<double?>>(4);
        // Step, Format and Decimals all use four decimals, matching the rounding in the getter of
        // NumericValue.
        builder.AddComponentParameter(5, "Min", (double?)0d);
        builder.AddComponentParameter(6, "Step", (double?)0.0001);
        builder.AddComponentParameter(7, "Format", "0.0000");
        builder.AddComponentParameter(8, "Decimals", (int?)4);
        builder.AddComponentParameter(9, "Placeholder", localizer["Enter distance"].Value);
        builder.AddComponentParameter(10, "CssClass", "w-full");
        builder.AddComponentParameter(11, "Value", NumericValue);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<double?>(this, newValue => { NumericValue = newValue; }));
        // Lets the Syncfusion box identify the bound property, as Blazor's two-way binding pattern
        // expects alongside Value and ValueChanged.
        builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<double?>>)(() => NumericValue));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n    ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "w-full sm:w-20 sm:flex-none");
        builder.OpenComponent<SfDropDownList<DistanceUnit, DistanceUnitOption>>(17);
        builder.AddComponentParameter(18, "DataSource", (IEnumerable<DistanceUnitOption>)unitOptions);
        builder.AddComponentParameter(19, "CssClass", "w-full");
        builder.AddComponentParameter(20, "Value", SelectedUnit);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<DistanceUnit>(this, newUnit => { SelectedUnit = newUnit; }));
        builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<DistanceUnit>>)(() => SelectedUnit));
        // The field settings tell the drop-down which properties of DistanceUnitOption give the
        // value and the label.
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<DropDownListFieldSettings>(24);
            childBuilder.AddComponentParameter(25, "Value", "Value");
            childBuilder.AddComponentParameter(26, "Text", "Text");
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Any unit not listed is treated as light years and returned unchanged.
    /// </summary>
    private double ConvertToLightYears(double value, DistanceUnit fromUnit)
    {
        return fromUnit switch
        {
            DistanceUnit.LightYear => value,
            DistanceUnit.KiloLightYear => value * 1000,
            DistanceUnit.MegalightYear => value * 1_000_000,
            _ => value
        };
    }

    /// <summary>
    /// Inverse of ConvertToLightYears: for example, 1,500,000 light years becomes 1.5 in
    /// MegalightYear, and unlisted units pass through unchanged.
    /// </summary>
    private double ConvertFromLightYears(double lightYears, DistanceUnit toUnit)
    {
        return toUnit switch
        {
            DistanceUnit.LightYear => lightYears,
            DistanceUnit.KiloLightYear => lightYears / 1000,
            DistanceUnit.MegalightYear => lightYears / 1_000_000,
            _ => lightYears
        };
    }
}
