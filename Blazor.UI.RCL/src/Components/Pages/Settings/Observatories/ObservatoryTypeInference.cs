using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

// The type-inference helpers the observatory grid and list call to open their generic
// Syncfusion components with the item type taken from the data source.
namespace __Blazor.Blazor.UI.RCL.Components.Pages.Settings.Observatories.ObservatoryGrid
{
    internal static class TypeInference
    {
        public static void CreateSfGrid_0<TValue>(RenderTreeBuilder __builder, int seq,
            int __seq0, string __arg0,
            int __seq1, IEnumerable<TValue> __arg1,
            int __seq2, bool __arg2,
            int __seq3, bool __arg3,
            int __seq4, bool __arg4,
            int __seq5, string __arg5,
            int __seq6, RenderFragment __arg6,
            int __seq7, Action<global::Syncfusion.Blazor.Grids.SfGrid<TValue>> __arg7)
        {
            __builder.OpenComponent<global::Syncfusion.Blazor.Grids.SfGrid<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "CssClass", __arg0);
            __builder.AddComponentParameter(__seq1, "DataSource", __arg1);
            __builder.AddComponentParameter(__seq2, "AllowPaging", __arg2);
            __builder.AddComponentParameter(__seq3, "AllowSorting", __arg3);
            __builder.AddComponentParameter(__seq4, "AllowResizing", __arg4);
            __builder.AddComponentParameter(__seq5, "Width", __arg5);
            __builder.AddAttribute(__seq6, "ChildContent", __arg6);
            __builder.AddComponentReferenceCapture(__seq7, __value => __arg7((global::Syncfusion.Blazor.Grids.SfGrid<TValue>)__value));
            __builder.CloseComponent();
        }
    }
}

namespace __Blazor.Blazor.UI.RCL.Components.Pages.Settings.Observatories.ObservatoryList
{
    internal static class TypeInference
    {
        public static void CreateSfListView_0<TValue>(RenderTreeBuilder __builder, int seq,
            int __seq0, string __arg0,
            int __seq1, IEnumerable<TValue> __arg1,
            int __seq2, string __arg2,
            int __seq3, RenderFragment __arg3)
        {
            __builder.OpenComponent<global::Syncfusion.Blazor.Lists.SfListView<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "CssClass", __arg0);
            __builder.AddComponentParameter(__seq1, "DataSource", __arg1);
            __builder.AddAttribute(__seq2, "role", __arg2);
            __builder.AddAttribute(__seq3, "ChildContent", __arg3);
            __builder.CloseComponent();
        }
    }
}
