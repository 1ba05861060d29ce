/*
 * Edits an angular size as a number plus a unit, keeping the bound Value in arc minutes whatever
 * unit is shown. The numeric box binds to NumericValue, which converts Value into the selected
 * unit for display and converts typed input back to arc minutes. The dropdown binds to
 * SelectedUnit, which changes only Unit, so switching units re-displays the same stored size. Each
 * change is reported through ValueChanged or UnitChanged for two-way binding by a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Shared.Model.ViewModel;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Common
{
    public class SizeWithUnitComponent : ApplicationComponentBase
    {
        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's renderer can match each node across
        /// renders when diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col sm:flex-row sm:items-center gap-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "min-w-0 flex-1");
            builder.OpenComponent<SfNumericTextBox<double?>>(4);
            builder.AddComponentParameter(5, "Min", (double?)0d);
            builder.AddComponentParameter(6, "Step", (double?)0.0001);
            builder.AddComponentParameter(7, "Format", "0.0000");
            builder.AddComponentParameter(8, "Decimals", (int?)4);
            builder.AddComponentParameter(9, "Placeholder", (string)localizer["Enter size"]);
            builder.AddComponentParameter(10, "CssClass", "w-full");
            builder.AddComponentParameter(11, "Value", NumericValue);
            // Edits go through the NumericValue setter, which converts them to arc minutes before
            // they reach Value.
            builder.AddComponentParameter(12, "ValueChanged",
                EventCallback.Factory.Create<double?>(this, newValue => NumericValue = newValue));
            builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<double?>>)(() => NumericValue));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(14, "\r\n    ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "w-full sm:w-28 sm:flex-none");
            builder.OpenComponent<SfDropDownList<SizeUnit, SizeUnitOption>>(17);
            builder.AddComponentParameter(18, "DataSource", (IEnumerable<SizeUnitOption>)unitOptions);
            builder.AddComponentParameter(19, "CssClass", "w-full");
            builder.AddComponentParameter(20, "Value", SelectedUnit);
            builder.AddComponentParameter(21, "ValueChanged",
                EventCallback.Factory.Create<SizeUnit>(this, newUnit => SelectedUnit = newUnit));
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<SizeUnit>>)(() => SelectedUnit));
            // Maps the dropdown's value and text onto SizeUnitOption's Value and Text properties
            // by name.
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<DropDownListFieldSettings>(24);
                fieldBuilder.AddComponentParameter(25, "Value", "Value");
                fieldBuilder.AddComponentParameter(26, "Text", "Text");
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Always held in arc minutes; null means no size has been entered.
        /// </summary>
        [Parameter] public double? Value { get; set; }
        [Parameter] public EventCallback<double?> ValueChanged { get; set; }
        [Parameter] public SizeUnit Unit { get; set; } = SizeUnit.ArcMinute;
        [Parameter] public EventCallback<SizeUnit> UnitChanged { get; set; }

        private double? NumericValue
        {
            // Only the displayed number is rounded to 4 decimals, matching the box's format; with
            // Value 90 and Unit Degree it shows 1.5, and the stored 90 is left untouched.
            get => Value.HasValue && Unit != SizeUnit.ArcMinute ? Math.Round(ConvertFromArcMinutes(Value.Value, Unit), 4) : Value;
            set
            {
                // Typing 2 with Unit Degree stores 120; the comparison keeps ValueChanged from
                // firing when the converted value equals the current one, and clearing the box
                // stores null.
                double? newValue = value.HasValue ? ConvertToArcMinutes(value.Value, Unit) : null;
                if (Value != newValue)
                {
                    Value = newValue;
                    _ = ValueChanged.InvokeAsync(newValue);
                }
            }
        }

        private SizeUnit SelectedUnit
        {
            get => Unit;
            set
            {
                // Value is not converted here, so 120 arc minutes shown as 2 degrees becomes 7200
                // after switching to arcsec; StateHasChanged re-renders the box with that figure.
                if (Unit != value)
                {
                    Unit = value;
                    _ = UnitChanged.InvokeAsync(value);
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Each case is the inverse of ConvertFromArcMinutes; any unit not listed passes through
        /// unchanged in both directions.
        /// </summary>
        private double ConvertToArcMinutes(double value, SizeUnit fromUnit) => fromUnit switch
        {
            SizeUnit.ArcSecond => value / 60d,
            SizeUnit.ArcMinute => value,
            SizeUnit.Degree => value * 60d,
            _ => value
        };

        private double ConvertFromArcMinutes(double arcMinutes, SizeUnit toUnit) => toUnit switch
        {
            SizeUnit.ArcSecond => arcMinutes * 60d,
            SizeUnit.ArcMinute => arcMinutes,
            SizeUnit.Degree => arcMinutes / 60d,
            _ => arcMinutes
        };

        [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
        /// <summary>
        /// The display text here is fixed rather than localized, unlike the placeholder.
        /// </summary>
        private List<SizeUnitOption> unitOptions = new List<SizeUnitOption>
        {
            new SizeUnitOption { Value = SizeUnit.ArcSecond, Text = "arcsec" },
            new SizeUnitOption { Value = SizeUnit.ArcMinute, Text = "arcmin" },
            new SizeUnitOption { Value = SizeUnit.Degree, Text = "°" }
        };
    }
}
