using Blazor.UI.RCL.Components.DeepSkyObjects;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.DSO;
using Syncfusion.Blazor.Navigations;
using System.Globalization;

namespace Blazor.UI.RCL.Components.Pages.DeepSkyObjects.Detail;

/// <summary>
/// Route wrapper for DeepSkyObjectDetailCore.
/// - /object/{ObjectId} - detail from object name
/// - /object/coordinates/{ra}/{dec} - detail from coordinates
/// </summary>
[Route("/object/{ObjectId}")]
[Route("/object/coordinates/{RaStr}/{DecStr}")]
public class DeepSkyObjectDetail : ApplicationComponentBase
{
   [Parameter] public string? ObjectId { get; set; }
   [Parameter] public string? RaStr { get; set; }
   [Parameter] public string? DecStr { get; set; }
   [Parameter] public DeepSkyObjectDto? OverwriteDSO { get; set; }

   [Inject] private Blazor.Model.SessionData.SessionData SessionData { get; set; } = null!;
   [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;

   private DeepSkyObjectDto? _loadedObject;

   /// <summary>
   /// Sequence numbers are fixed literals so the renderer can match frames between renders. Keep
   /// them unique and in increasing order.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
      {
         titleBuilder.AddContent(2, GetPageTitle());
      }));
      builder.CloseComponent();

      builder.OpenElement(4, "div");
      builder.AddAttribute(5, "class", "am-page-shell");
      builder.OpenComponent<DeepSkyObjectDetailCore>(6);
      // Only one route fills its values. On the name route RA and Dec are null, and on the
      // coordinates route ObjectId is null.
      builder.AddComponentParameter(7, "ObjectId", ObjectId);
      builder.AddComponentParameter(8, "RightAscension", GetRightAscension());
      builder.AddComponentParameter(9, "Declination", GetDeclination());
      builder.AddComponentParameter(10, "OverwriteDSO", OverwriteDSO);
      builder.AddComponentParameter(11, "OnObjectLoaded", EventCallback.Factory.Create<DeepSkyObjectDto>(this, OnObjectLoaded));
      builder.CloseComponent();
      builder.CloseElement();
   }

   /// <summary>
   /// Returns the coordinates as double if RaStr/DecStr are set, otherwise null
   /// </summary>
   private double? GetRightAscension()
   {
      // Text that is empty or fails double.TryParse, which uses the invariant culture's number
      // format, gives null instead of an error.
      if (!string.IsNullOrEmpty(RaStr) && double.TryParse(RaStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var ra))
         return ra;
      return null;
   }

   private double? GetDeclination()
   {
      if (!string.IsNullOrEmpty(DecStr) && double.TryParse(DecStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var dec))
         return dec;
      return null;
   }

   /// <summary>
   /// Returns the page title based on the loaded object
   /// </summary>
   private string GetPageTitle()
   {
      if (_loadedObject is not null)
      {
         // RightAscension is divided by 15 to show it in hours, so 180 becomes "12.00h".
         // Declination is shown unchanged in degrees.
         return _loadedObject.SimbadObjectType.BaseType == "Position"
            ? $"Position: RA {(_loadedObject.RightAscension / 15):F2}h, Dec {_loadedObject.Declination:F2}°"
            : _loadedObject.GetDisplayNameWithMatchingName();
      }

      // Shown until OnObjectLoaded first supplies an object.
      return "Object Details";
   }

   /// <summary>
   /// Callback when the object is loaded - updates the page title
   /// </summary>
   private async Task OnObjectLoaded(DeepSkyObjectDto dso)
   {
      _loadedObject = dso;
      // The title only changes when this component renders again.
      StateHasChanged();
   }
}
