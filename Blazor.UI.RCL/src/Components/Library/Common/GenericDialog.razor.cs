/*
 * Renders a modal Syncfusion dialog, 200px wide and without a close icon, whose header shows Title
 * centred and whose body shows a large spinner above Message. Its visibility follows the Visible
 * parameter: each render passes Visible to the dialog, and when the dialog reports a change, the
 * callback writes the new value back into Visible so the next render passes it on.
 */
namespace Blazor.UI.RCL.Components.Library.Common
{
    public class GenericDialog : Blazor.UI.RCL.Services.ApplicationComponentBase
    {
        #nullable disable
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(0);
            __builder.AddComponentParameter(1, "IsModal", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            // With the close icon turned off, the header shows no button for dismissing the
            // dialog, so it closes when Visible is set to false.
            __builder.AddComponentParameter(2, "ShowCloseIcon", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            __builder.AddComponentParameter(3, "Width", (object)"200px");
            __builder.AddComponentParameter(4, "Visible", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Visible));
            // This is two-way binding: the inferred callback stores the value the dialog reports
            // in this component's Visible. Later renders then pass the updated value rather than
            // the one the parent last supplied.
            __builder.AddComponentParameter(5, "VisibleChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>((object)this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>((object)this, __value => Visible = __value, Visible))));
            __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(7);
                __builder2.AddAttribute(8, "Header", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(9, "div");
                    __builder3.AddAttribute(10, "class", "text-center");
                    __builder3.AddContent(11, Title);
                    __builder3.CloseElement();
                }));
                __builder2.AddAttribute(12, "Content", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(13, "div");
                    __builder3.AddAttribute(14, "class", "flex flex-col items-center p-4");
                    // The spinner is fixed markup. Between renders, only the Message text below it
                    // changes.
                    __builder3.AddMarkupContent(15, "<div class=\"spinner spinner-lg\"></div>\r\n                ");
                    __builder3.OpenElement(16, "div");
                    __builder3.AddAttribute(17, "class", "mt-4");
                    __builder3.AddContent(18, Message);
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        [Microsoft.AspNetCore.Components.Parameter] public bool Visible { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<bool> VisibleChanged { get; set; }

        [Microsoft.AspNetCore.Components.Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        /// <summary>
        /// Both text parameters fall back to fixed English strings when the caller passes nothing.
        /// AddContent renders them as text rather than markup, so any HTML in them is shown
        /// literally.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public string Title { get; set; } = "Loading";

        [Microsoft.AspNetCore.Components.Parameter] public string Message { get; set; } = "Loading...";

    }
}
